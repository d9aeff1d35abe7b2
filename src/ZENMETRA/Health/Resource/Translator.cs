/*
 * Extension methods turn a HealthResources value into lazily translated text through the resource
 * pool manager.
 */
namespace ZENMETRA.Health.Resource
{
    using System;
    using ZENMETRA.Common.Localization.ResourcePool;

    public static class Translator
    {
        public static Lazy<string> Translate(this HealthResources lang, bool showErrCodeIfExists = true, params object[] args)
        {
            return NLanguageResourcePoolManager.TranslateLazy(lang, showErrCodeIfExists, args);
        }

        /// <summary>
        /// This shorter overload passes true, so error codes are shown whenever one exists.
        /// </summary>
        public static Lazy<string> Translate(this HealthResources lang, params object[] args)
        {
            return Translate(lang, true, args);
        }
    }
}
