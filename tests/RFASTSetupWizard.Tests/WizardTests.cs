using System.Collections.Generic;
using Microsoft.Win32;
using RFASTSetupWizard;
using Xunit;

namespace RFASTSetupWizard.Tests
{
    // Only the wizard code that loads without PresentationFramework runs under Mono: the navigation
    // list and the completion flag. ApplyConfiguration reads MainWindow.menus (a WPF Window), so Mono
    // cannot compile it here.
    public class WizardTests
    {
        static WizardTests()
        {
            if (System.Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
                System.Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString("N"))).FullName);
        }

        [Fact]
        public void NavigationWrapsForwardAndStopsAtTheFirstPageGoingBack()
        {
            var menus = new List<WizardPage> { new WizardPage { ID = 1 }, new WizardPage { ID = 2 }, new WizardPage { ID = 6 } };

            Assert.Equal(2, menus.NextOf(menus[0]).ID);
            Assert.Equal(1, menus.NextOf(menus[2]).ID);
            Assert.Equal(2, menus.PreviousOf(menus[2]).ID);
            Assert.Equal(1, menus.PreviousOf(menus[0]).ID);
        }

        [Fact]
        public void CompletionIsRecordedAsConfigStatusOne()
        {
            ConfigurationManager.CreateRegistryEntry();

            using (var key = Registry.LocalMachine.OpenSubKey(@"Software\Briririo\SetupWizard"))
            {
                Assert.Equal(1, key.GetValue("ConfigStatus"));
            }
        }
    }
}
