// Stand-in for the maker's framework library ZENMETRA.Common: not the real one.
namespace ZENMETRA.Common.Localization.ResourcePool
{
    using System;
    using System.Globalization;
    using System.Reflection;
    using System.Resources;
    using ZENMETRA.Common.ErrorRepository.Attributes;
    using ZENMETRA.Common.Localization.Attributes;

    public static class NLanguageResourcePoolManager
    {
        /// <summary>
        /// The enum member's text from the resources that its type's NLanguageResourceAttribute
        /// names, for the current UI culture, formatted with args. With showErrCodeIfExists and an
        /// NProjectInitialsAttribute on the type, the text starts with the error code, for example
        /// "Health-0014: ".
        /// </summary>
        public static Lazy<string> TranslateLazy(Enum lang, bool showErrCodeIfExists, params object[] args)
        {
            return new Lazy<string>(() =>
            {
                var type = lang.GetType();
                var source = type.GetCustomAttribute<NLanguageResourceAttribute>();
                var resources = new ResourceManager(source.BaseName, source.ResourceType.Assembly);
                var text = resources.GetString(lang.ToString(), CultureInfo.CurrentUICulture);

                if (args != null && args.Length > 0)
                    text = String.Format(text, args);

                var initials = type.GetCustomAttribute<NProjectInitialsAttribute>();
                if (showErrCodeIfExists && initials != null)
                    text = String.Format("{0}-{1:D4}: {2}", initials.Initials, Convert.ToInt32(lang), text);

                return text;
            });
        }
    }
}

namespace ZENMETRA.Common.Localization.Attributes
{
    using System;

    /// <summary>
    /// Names the resources (base name and a type of their assembly) that hold an enum's texts.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public class NLanguageResourceAttribute : Attribute
    {
        public NLanguageResourceAttribute(string baseName, Type resourceType)
        {
            BaseName = baseName;
            ResourceType = resourceType;
        }

        public string BaseName { get; private set; }

        public Type ResourceType { get; private set; }
    }
}

namespace ZENMETRA.Common.ErrorRepository.Attributes
{
    using System;

    /// <summary>
    /// The project's initials, which start the error codes of the enum's members. The error type
    /// is not needed here.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public class NProjectInitialsAttribute : Attribute
    {
        public NProjectInitialsAttribute(string initials, Type errorType)
        {
            Initials = initials;
        }

        public string Initials { get; private set; }
    }
}

namespace ZENMETRA.Common.Attributes
{
    using System;

    /// <summary>
    /// The application's security framework id, given as a Guid string.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ZENMETRASecurityIdAttribute : Attribute
    {
        public ZENMETRASecurityIdAttribute(string securityId)
        {
            SecurityId = new Guid(securityId);
        }

        public Guid SecurityId { get; private set; }
    }
}
