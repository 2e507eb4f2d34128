/*
 * Bindable data for one wizard page: its control, navigation flags and list icon.
 */
namespace RFASTSetupWizard
{
    public class WizardPage:ObservableObject
    {
        int _id;
        string _name;
        MenuStatus _status;
        string _MenuImage;
        IPageUserControl _controltoLoad;
        bool _isCurrent;
        bool _isLast;
        bool _isPrevious;
        bool _isNext;
        /// <summary>
        /// Pages start enabled. setMenues turns some of them off, and Next and Back skip disabled
        /// ones.
        /// </summary>
        bool _isEnabled = true;

        /// <summary>
        /// ID, PageName, IsLast, IsPrevious and IsNext raise no change notification, so later
        /// changes do not refresh bound views. CreateMenuList sets them once.
        /// </summary>
        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public string PageName
        {
            get { return _name; }
            set { _name = value; }
        }

        public MenuStatus Status
        {
            get { return _status; }
            set 
            { 
                _status = value;
                NotifyPropertyChanged("Status");
            }
        }

        /// <summary>
        /// Path of the list icon. ConfigurationManager and btnNext_Click set it to the configured
        /// or warning image.
        /// </summary>
        public string MenuImage
        {
            get { return _MenuImage; }
            set 
            { 
                _MenuImage = value;
                NotifyPropertyChanged("MenuImage");
            }
        }

        public IPageUserControl ControltoLoad
        {
            get { return _controltoLoad; }
            set 
            { 
                _controltoLoad = value;
                NotifyPropertyChanged("ControltoLoad");
            }
        }

        /// <summary>
        /// Navigation clears this on the old page before fillPage sets it on the new one.
        /// </summary>
        public bool IsCurrent
        {
            get { return _isCurrent; }
            set 
            { 
                _isCurrent = value;
                NotifyPropertyChanged("IsCurrent");
            }
        }

        public bool IsLast
        {
            get { return _isLast; }
            set { _isLast = value; }
        }

        public bool IsPrevious
        {
            get { return _isPrevious; }
            set { _isPrevious = value; }
        }

        public bool IsNext
        {
            get { return _isNext; }
            set { _isNext = value; }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                NotifyPropertyChanged("IsEnabled");
            }
        }



    }
}
