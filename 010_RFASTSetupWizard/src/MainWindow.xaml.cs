/*
 * Drives the wizard window: it builds the fixed page list, shows one page at a time and moves
 * between pages with Next and Back. The static menus list is shared with ConfigurationManager,
 * which picks pages by position, and setMenues disables the pages the chosen server role does not
 * need. Before any move, the page's own control decides through PerformNext or PerformPrevious
 * whether navigation may go ahead, and fillPage then swaps the content and sets the buttons. The
 * Summary page shows Apply, which raises ApplyConfig, while Exit may record completion and start
 * another program before shutting down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace RFASTSetupWizard
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set when the exit checkbox is checked. This class never clears it.
        /// </summary>
        bool ExitForNow = false;

        /// <summary>
        /// A handler must be subscribed before Apply is pressed, because btnApply_Click invokes
        /// this directly.
        /// </summary>
        public static event Delegate_ApplyConfiguration ApplyConfig;

        /// <summary>
        /// Built once in the constructor. Order matters, because ConfigurationManager and setMenues
        /// address pages by indexes 1 to 3.
        /// </summary>
        public static List<WizardPage> menus;
        WizardPage currentPage;

        public MainWindow()
        {
            InitializeComponent();
            CreateMenuList();
            listViewMenus.Items.Clear();
            foreach (var _item in menus)
            {
                listViewMenus.Items.Add(_item);
            }
            // Starts on the License page, which CreateMenuList marks as IsCurrent.
            currentPage = menus.First();
            fillPage(currentPage);
        }

        /// <summary>
        /// Compares the whole role string for equality with each lowercase name, so any other value
        /// leaves every page enabled. Next and Back skip the pages disabled here.
        /// </summary>
        public static void setMenues()
        {
            if (ConfigurationManager.LicSerServerRole == Briririo.Zalvimex.Prime.SERVERROLE.CORE.ToString().ToLower())
            {
                //Don't configure Edge
                menus.Skip(3).First().IsEnabled = false;
            }
            else if (ConfigurationManager.LicSerServerRole == Briririo.Zalvimex.Prime.SERVERROLE.EDGE.ToString().ToLower())
            {
                //Don't configure core
                menus.Skip(1).First().IsEnabled = false;
                menus.Skip(2).First().IsEnabled = false;
            }
        }

        /// <summary>
        /// Jumps straight to the clicked item without calling PerformNext or PerformPrevious.
        /// </summary>
        private void ListViewMenus_Click(object sender, MouseButtonEventArgs e)
        {
            WizardPage _selectedPage = (WizardPage)(sender as ListView).SelectedItem;

            if (_selectedPage != null)
            {
                currentPage.IsCurrent = false;
                currentPage = _selectedPage;
                fillPage(currentPage);
            }
        }

        /// <summary>
        /// Records completion and launches the next program only for a file-based license or when
        /// the exit checkbox was ticked. The application shuts down in every case.
        /// </summary>
        void btnExit_Click(object sender, RoutedEventArgs e)
        {
            if ((ConfigurationManager.LicenseConfigType == LicenseConfigType.GetLicenseFromFile) || ExitForNow)
            {
                ConfigurationManager.CreateRegistryEntry();
                LaunchZalvimex();
            }
            Application.Current.Shutdown();
        }

        void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // The page's control checks and keeps its answers. A false result leaves the wizard on
            // the same page.
            if (currentPage.ControltoLoad.PerformNext())
            {
                currentPage.MenuImage = @"/Images/configured.png";
                currentPage.IsCurrent = false;
                // Skips disabled pages, and NextOf wraps from the last page to the first. E.g.
                // with Edge disabled, Next from Backend File Server lands on Summary.
                do
                {
                    currentPage = menus.NextOf<WizardPage>(currentPage);
                }
                while (!currentPage.IsEnabled);
                fillPage(currentPage);
            }
        }

        void btnBack_Click(object sender, RoutedEventArgs e)
        {
            if (currentPage.ControltoLoad.PerformPrevious())
            {
                currentPage.IsCurrent = false;
                // PreviousOf stops at the first page instead of wrapping, so Back from index 1
                // returns index 0.
                do
                {
                    currentPage = menus.PreviousOf<WizardPage>(currentPage);
                }
                while (!currentPage.IsEnabled);
                fillPage(currentPage);
                // Overrides fillPage, which shows the checkbox on the License page, so returning
                // there by Back keeps it hidden.
                cbExitConfig.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        void btnApply_Click(object sender, RoutedEventArgs e)
        {
            ApplyConfig();
        }

        /// <summary>
        /// IDs run 1 to 4 and then 6. Only the checks against MenuID.License read them, while
        /// navigation and ConfigurationManager use list position.
        /// </summary>
        void CreateMenuList()
        {
            WizardPage _menu = null;
            menus = new List<WizardPage>();

            //License Configuration
            _menu = new WizardPage()
            {
                ID = 1,
                PageName = "License Configuration",
                Status = MenuStatus.NotConfigured,
                ControltoLoad = new View.LicenseConfig(),
                IsCurrent = true,
                IsLast = false,
                IsPrevious = false,
                IsNext = false
            };

            menus.Add(_menu);

            //Core Config -- Service User
            _menu = new WizardPage()
            {
                ID = 2,
                PageName = "Core Configuration - Service Account",
                ControltoLoad = new View.CoreConfigServiceUser(),
                Status = MenuStatus.NotConfigured,
                IsLast = false,
                IsPrevious = true,
                IsNext = true
            };
            menus.Add(_menu);

            //Core Config -- Filer Server
            _menu = new WizardPage()
            {
                ID = 3,
                PageName = "Core Configuration - Backend File Server",
                ControltoLoad = new View.CoreConfigBackendServer(),
                Status = MenuStatus.NotConfigured,
                IsLast = false,
                IsPrevious = true,
                IsNext = true
            };
            menus.Add(_menu);

            _menu = new WizardPage()
            {
                ID = 4,
                PageName = "Edge Configuration",
                ControltoLoad = new View.EdgeConfig(),
                Status = MenuStatus.NotConfigured,
                IsLast = false,
                IsPrevious = true,
                IsNext = true
            };
            menus.Add(_menu);

            //Completed
            _menu = new WizardPage()
            {
                ID = 6,
                PageName = "Summary",
                ControltoLoad = new View.ConfigSummary(),
                Status = MenuStatus.NotConfigured,
                IsLast = true,
                IsPrevious = true,
                IsNext = false
            };
            menus.Add(_menu);
        }

        /// <summary>
        /// Sets Back from IsPrevious and Next from IsNext, except that a registered license unlocks
        /// Next on the License page, whose IsNext is false. Apply replaces Exit only on the last
        /// page.
        /// </summary>
        void fillPage(WizardPage page)
        {
            ContentUserControl.Content = page.ControltoLoad;
            btnBack.IsEnabled = page.IsPrevious;
            if (ConfigurationManager.IsLicSerRegisterred && page.ID == (int)MenuID.License)
            {
                btnNext.IsEnabled = true;
            }
            else
            {
                btnNext.IsEnabled = page.IsNext;
            }

            page.IsCurrent = true;
            if (page.IsLast)
            {
                btnApply.Visibility = System.Windows.Visibility.Visible;
                btnExit.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                btnApply.Visibility = System.Windows.Visibility.Hidden;
                btnExit.Visibility = System.Windows.Visibility.Visible;
            }
            // Lets the page's control refresh each time it becomes current, including on revisits.
            page.ControltoLoad.OnActivatePage();

            if (page.ID == (int)MenuID.License)
            {
                cbExitConfig.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                cbExitConfig.Visibility = System.Windows.Visibility.Hidden;
            }
        }   

        void cbExitConfig_Checked(object sender, RoutedEventArgs e)
        {
            ExitForNow = true;
        }

        /// <summary>
        /// Starts the executable by bare file name and then closes this window. If the process
        /// cannot start, Process.Start throws and the window stays open.
        /// </summary>
        void LaunchZalvimex()
        {
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
            startInfo.FileName = "Zalvimex.exe";
            System.Diagnostics.Process.Start(startInfo);
            this.Close();
        }
    }
}
