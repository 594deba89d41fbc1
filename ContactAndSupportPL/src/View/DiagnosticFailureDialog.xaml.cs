/*
 * Shows a window listing support contacts after a diagnostic test fails. MEF creates a new
 * instance for each import. The constructor loads the contact information and a localized title
 * template. The caller then sets TestName, whose setter fills the template and only then loads the
 * XAML content. Clicking a contact link runs its action through the contact service and closes the
 * window.
 */
namespace ContactAndSupportPL.View
{
    using System;
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using ContactAndSupportAPI;
    using ContactAndSupportPL.ViewModel;
    using MiteVelToolkit.Localization;

    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class DiagnosticFailureDialog : Window
    {
        private readonly IContactAndSupport _contactAndSupport;
        private string _title;
        
        [ImportingConstructor]
        public DiagnosticFailureDialog(IContactAndSupport contactAndSupport, ILocalizationService localizationService)
        {
            this._contactAndSupport = contactAndSupport;
            this.ContactAndSupportInfo = this._contactAndSupport.GetContactInformation();
            this.DataContext = this;
            // The title is kept as a template containing "{0}", and the TestName setter inserts
            // the test name later.
            this._title = localizationService.GetLocalizedResource<string>("ContactAndSupport", "08.11_Title_1").ToString();
        }

        public ContactInformation ContactAndSupportInfo { get; set; }

        public ContactType ContactViewType { get; set; }

        public string TestName
        {
            set
            {
                this._title = this._title.Replace("{0}",value);                
                // InitializeComponent is not called in the constructor, so the bindings, including
                // those to TestName, are created only after the title has been filled.
                this.InitializeComponent();
            }
            get
            {
                return this._title;
            }
        }        

        public void ExecuteContactAction(Contact contact)
        {
            // A contact with no link URL is ignored, and the window stays open.
            if (contact != null && !string.IsNullOrEmpty(contact.LinkUrl))
            {
                this._contactAndSupport.ExecuteContactAction(contact);
                this.Close();
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            var selectedContact = this.DataGrid_Standard.SelectedItem as ContactAndSupportAPI.Contact;            
            this.ExecuteContactAction(selectedContact);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
