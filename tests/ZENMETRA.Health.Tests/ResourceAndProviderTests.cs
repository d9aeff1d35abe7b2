using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Xunit;
using ZENMETRA.Health.Resource;
using ZENMETRA.Monitoring.Types.Settings;

namespace ZENMETRA.Health.Tests
{
    public class ResourceAndProviderTests
    {
        private static Assembly AssemblyWith(params (Type attribute, string value)[] attributes) =>
            AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("Info" + Guid.NewGuid().ToString("N")), AssemblyBuilderAccess.Run,
                attributes.Select(a => new CustomAttributeBuilder(a.attribute.GetConstructor(new[] { typeof(string) }), new object[] { a.value })));

        [Fact]
        public void Translate_FormatsTheArgumentsAfterTheErrorCode()
        {
            Assert.Equal("Health-0014: PullIntervalSecs cannot be less than or equal to 0.",
                HealthResources.ParamCannotBeLessEq.Translate("PullIntervalSecs", 0).Value);
            Assert.Equal("Stopping the status sender.", HealthResources.StoppingStatusSender.Translate(false).Value);
        }

        [Fact]
        public void AppName_TakesTheTitleThenTheProductThenEmpty()
        {
            var settings = new HealthDetailSettings();
            Assert.Equal("Title", new TestHealthProvider(settings, infoLibrary: AssemblyWith((typeof(AssemblyTitleAttribute), "Title"), (typeof(AssemblyProductAttribute), "Product"))).AppName);
            Assert.Equal("Product", new TestHealthProvider(settings, infoLibrary: AssemblyWith((typeof(AssemblyTitleAttribute), ""), (typeof(AssemblyProductAttribute), "Product"))).AppName);
            Assert.Equal("", new TestHealthProvider(settings, infoLibrary: AssemblyWith((typeof(AssemblyProductAttribute), ""))).AppName);
        }

        [Fact]
        public void MissingAssemblyAttributes_ThrowTheirMessages()
        {
            var provider = new TestHealthProvider(new HealthDetailSettings(), infoLibrary: AssemblyWith());
            Assert.Equal(HealthResources.LibNotContainsAppNameInfo.Translate().Value, Assert.Throws<Exception>(() => provider.AppName).Message);
            Assert.Equal(HealthResources.LibNotContainsAppIDInfo.Translate().Value, Assert.Throws<Exception>(() => provider.SecurityID).Message);
            Assert.Equal(HealthResources.LibNotContainsAppDescInfo.Translate().Value, Assert.Throws<Exception>(() => provider.AppDescription).Message);
        }

        [Fact]
        public void Provider_ReadsSettingsAndTheAssemblyInfo()
        {
            var provider = new TestHealthProvider(new HealthDetailSettings { PullIntervalSecs = 2, AvgValueCollectionSize = 7 });
            Assert.Equal(604800 / 14, provider.TempQueueSize);
            Assert.Equal(new Guid("0f8fad5b-d9cb-469f-a165-70867728950e"), provider.SecurityID);
            Assert.Equal("Tests of ZENMETRA.Health", provider.AppDescription);

            var core = provider.CoreAsmVersions.ToList();
            var health = typeof(NHealthMonitor).Assembly;
            Assert.Contains(core, v => v.AsmFullName == health.FullName && v.FileVersion == FileVersionInfo.GetVersionInfo(health.Location).FileVersion);
            Assert.DoesNotContain(core, v => v.AsmFullName == typeof(Assert).Assembly.FullName);
        }
    }
}
