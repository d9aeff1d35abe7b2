using ZENMETRA.Common.Attributes;
using ZENMETRA.Common.Utils.Extensions;
using ZENMETRA.Health.Interfaces;
using ZENMETRA.Health.Resource;
using ZENMETRA.Monitoring.Interfaces;
using ZENMETRA.Monitoring.Types.Settings;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace ZENMETRA.Health.Types
{
    /// <summary>
    /// Default user defined health provider implementation
    /// </summary>
    [Serializable()]
    public abstract class DefaultHealthProvider : INHealthProvider
    {
        #region Vars

        /// <summary>
        /// Filled on the first successful read and reused afterwards. An empty list causes the
        /// assembly to be read again.
        /// </summary>
        private List<Attribute> customAttributes;
        /// <summary>
        /// Zero means not computed yet; see CalculateTempQueueSize.
        /// </summary>
        private int fTempQueueSize;
        /// <summary>
        /// Created lazily and replaced by ChangeInfoProvider, always under infoProviderLocker.
        /// </summary>
        private INInfoProvider fINInfoProvider;

        #endregion Vars

        /// <summary>
        /// The overridden method retrieves all assemblies ZENMETRA version information which the application host uses
        /// </summary>
        protected abstract IEnumerable<HealthAsmVersion> getAppAsmVersions();

        /// <summary>
        /// The overridden method retrieves the given application info and counter provider instance
        /// </summary>
        protected abstract INInfoProvider getInfoProviderInstance();

        /// <summary>
        /// The overridden method retrieves the assembly that contains assembly level attribute descriptions
        /// </summary>
        protected abstract Assembly GetAssemblyInfoLibrary();

        /// <summary>
        /// More detailed health monitoring settings
        /// </summary>
        protected HealthDetailSettings settings;

        public DefaultHealthProvider() : this(new HealthDetailSettings() { }) { }

        /// <summary>
        /// .Ctor
        /// </summary>
        /// <param name="settings">More detailed health monitoring settings</param>
        public DefaultHealthProvider(HealthDetailSettings settings)
        {
            // A null settings object is replaced with defaults, so the property getters never
            // dereference null.
            this.settings = settings.NotAssigned() ? new HealthDetailSettings() { } : settings;
        }


        /// <summary>
        /// Returns custom attribute from GetAssemblyInfoLibrary call
        /// </summary>
        /// <typeparam name="T">A constraint clause that requires T to inherit Attribute class</typeparam>
        private T GetCustomAttribute<T>() where T : Attribute
        {
            // A null library assembly returns default(T), i.e. null, and callers treat that as a
            // missing attribute.
            if (customAttributes.IsNullOrEmpty())
            {
                Assembly asm = GetAssemblyInfoLibrary();

                if (asm.NotAssigned())
                    return default(T);

                customAttributes = asm.
                    GetCustomAttributes(true).
                    OfType<Attribute>().
                    ToList();
            }

            // Only the first attribute of type T is used; duplicates are ignored.
            return (T)customAttributes.Where(ca => ca is T).FirstOrDefault();
        }

        private String getApplicationName()
        {
            var titleAttr = GetCustomAttribute<AssemblyTitleAttribute>();
            var productAttr = GetCustomAttribute<AssemblyProductAttribute>();

            // Throws only when both attributes are missing. If they exist but hold no value, the
            // name is String.Empty.
            if (titleAttr.NotAssigned() && productAttr.NotAssigned())
                throw new Exception(HealthResources.LibNotContainsAppNameInfo.Translate().Value);

            // The title wins when assigned, then the product, then the empty string.
            return titleAttr.NotAssigned() || !titleAttr.Title.Assigned() ?
                  (productAttr.NotAssigned() || !productAttr.Product.Assigned() ? String.Empty : productAttr.Product) :
                   titleAttr.Title;
        }

        private Guid getSecurityID()
        {
            ZENMETRASecurityIdAttribute securityIdAttr = GetCustomAttribute<ZENMETRASecurityIdAttribute>();

            if (securityIdAttr.NotAssigned())
                throw new Exception(HealthResources.LibNotContainsAppIDInfo.Translate().Value);

            return securityIdAttr.SecurityId;
        }

        private String getAppDescription()
        {
            AssemblyDescriptionAttribute descAttr = GetCustomAttribute<AssemblyDescriptionAttribute>();

            if (descAttr.NotAssigned())
                throw new Exception(HealthResources.LibNotContainsAppDescInfo.Translate().Value);

            return descAttr.Description;
        }

        /// <summary>
        /// Empty in self-monitoring mode. Otherwise the keys come from InfoProviderInstance, the
        /// provider in use.
        /// </summary>
        private String[] BuildExternalObservationUserKeys()
        {
            if (ExternalProcessObservation == false)
                return new string[] { };

            var provider = InfoProviderInstance();

            return provider.Counters.Select(c => c.UserKey).ToArray();
        }

        private int CalculateTempQueueSize()
        {
            // Computed once and then cached, so later settings changes are not reflected.
            if (fTempQueueSize <= 0)
            {
                int paramMultiple = checked(PullIntervalSecs * AvgValueCollectionSize);
                // Seven days of seconds divided by the seconds one averaged sample covers,
                // truncated. Example: 604800 / (5 s × 12) = 10080 entries. A zero product would
                // throw DivideByZeroException; NHealthMonitor validates both factors before the
                // sender reads this.
                fTempQueueSize = Convert.ToInt32(new TimeSpan(7, 0, 0, 0).TotalSeconds) / paramMultiple;
            }

            return fTempQueueSize;
        }

        private List<HealthAsmVersion> BuildZENMETRAAsmFileVersions()
        {
            var coreAsm = GetAssemblyInfoLibrary();

            if (coreAsm.NotAssigned())
                throw new Exception(HealthResources.LibNotFoundExtractCoreUsage.Translate().Value);

            // An assembly counts as core when its public key token string equals that of the
            // assembly-info library.
            string ZENMETRAPk = coreAsm.GetPublicKeyTokenStr();

            List<HealthAsmVersion> result = new List<HealthAsmVersion>();

            // Takes a snapshot of the loaded assemblies at call time and is recomputed on every
            // CoreAsmVersions read.
            AppDomain.CurrentDomain.GetAssemblies().ToList().ForEach(asm =>
            {
                if (asm.GetPublicKeyTokenStr() == ZENMETRAPk)
                {
                    String fileVersion = FileVersionInfo.GetVersionInfo(asm.Location).FileVersion;

                    result.Add(new HealthAsmVersion() { AsmFullName = asm.FullName, FileVersion = fileVersion });
                }
            });

            return result;
        }


        #region INHealthProvider(.NET Requirements) Members

        /// <summary>
        /// Asynchronous access object for before the INInfoProvider call
        /// </summary>
        private Object infoProviderLocker = new Object();

        public IEnumerable<HealthAsmVersion> AppAsmVersions
        {
            get
            {
                return getAppAsmVersions();
            }
        }

        /// <summary>
        /// The lock makes concurrent first calls create only one instance and keeps them from
        /// racing ChangeInfoProvider.
        /// </summary>
        public INInfoProvider InfoProviderInstance()
        {
            lock (infoProviderLocker)
            {
                if (fINInfoProvider.NotAssigned())
                {
                    fINInfoProvider = getInfoProviderInstance();
                }

                return fINInfoProvider;
            }
        }

        public virtual void ChangeInfoProvider(INInfoProvider newProvider)
        {
            // A non-null replacement means getInfoProviderInstance is never called again after a
            // change.
            if (newProvider.NotAssigned())
                throw new ArgumentNullException("newProvider");

            // Even so call is forbidden from the different thread it is possible that a thread is trying to call 
            // InfoProviderInstance method. At that moment this object can be null. On the other hand there are risks that we should 
            // consider. At the time one thread is trying to get the object a second thread can call ChangeInfoProvider method before the first
            // thread get the INInfoProvider. In this case the first thread gets null and sets a new provider value, sadly previous changes of an INInfoProvider user 
            // would be lost. Although it looks like an unlikely scenario it is more safe to lock it.
            lock (infoProviderLocker)
            {
                fINInfoProvider = newProvider;
            }
        }


        /// <summary>
        /// Retrieves ZENMETRA Core usage assembly version information
        /// </summary>
        public virtual IEnumerable<HealthAsmVersion> CoreAsmVersions
        {
            get
            {
                return BuildZENMETRAAsmFileVersions();
            }
        }

        /// <summary>
        /// Retrieves queue size which uses temporarily incoming (or outgoing) monitoring server
        /// </summary>
        public virtual int TempQueueSize
        {
            get
            {
                return CalculateTempQueueSize();
            }
        }

        /// <summary>
        /// Retrieves seconds that how often new informations will be able to take (min val. is 1 sec)
        /// </summary>
        public virtual int PullIntervalSecs
        {
            get
            {
                return settings.PullIntervalSecs;
            }
        }

        /// <summary>
        /// Retrieves number of stored raw data collections (min val. is 1)
        /// </summary>
        public virtual int AvgValueCollectionSize
        {
            get
            {
                return settings.AvgValueCollectionSize;
            }
        }

        /// <summary>
        /// Retrieves value that detects if health informations will be durable or temporarily
        /// </summary>
        public virtual bool Durable
        {
            get
            {
                return settings.Durable;
            }
        }
        /// <summary>
        /// Retrieves the absolute path if "Durable" property value is 'true'
        /// </summary>
        public virtual String HealthLogPath
        {
            get
            {
                return settings.HealthLogPath;
            }
        }

        /// <summary>
        /// Retrieves the task execution priority
        /// </summary>
        public virtual ThreadPriority ExecutionPriority
        {
            get
            {
                return ThreadPriority.Lowest;
            }
        }

        /// <summary>
        /// Retrieves the application name
        /// </summary>
        public virtual String AppName
        {
            get
            {
                // The name, security ID and description below are read on every access and throw
                // when their attribute is missing.
                return getApplicationName();
            }
        }

        /// <summary>
        /// Retrieves the Guid of the Application instance
        /// </summary>
        public virtual Guid SecurityID
        {
            get
            {
                return getSecurityID();
            }
        }

        /// <summary>
        /// Retrieves additional application info
        /// </summary>
        public virtual String AppDescription
        {
            get
            {
                return getAppDescription();
            }
        }

        /// <summary>
        /// Retrieves the tenant id on the running process
        /// </summary>
        public virtual Guid Tenant
        {
            get
            {
                return DefaultValueExtensions.LOGO_TenantGuid();
            }
        }

        /// <summary>
        /// Retrieves the Boolean value determines whether this application instance performs self-check or health process is externally performing as an agent
        /// </summary>
        public virtual bool ExternalProcessObservation
        {
            get
            {
                return settings.ExternalProcessObservation;
            }
        }

        /// <summary>
        /// Retrieves the user provided naming informations list for externally observation(i.e. Health.Agent performs user id's of health info provider counters)
        /// </summary>
        public virtual String[] ExternalObservationUserKeys
        {
            get
            {
                return BuildExternalObservationUserKeys();
            }
        }

        #endregion
    }
}
