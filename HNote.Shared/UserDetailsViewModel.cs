/*
 * Edits and saves the user's own profile: Start, called from the constructor, loads the stored
 * details into bindable fields, and the save command validates them and hands them back to the
 * user repository. An OnVessel flag switches between vessel fields and land fields, clearing the
 * ones not in use and choosing the validation rule sets. After the first successful save the page
 * goes to SpringBoardPage; after later saves it goes back. The last validation toast is kept so
 * OnDestroy can dispose it.
 */
using System.Text;
using System.Threading.Tasks;
using FluentValidation;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using HNote.Core.Validators;
using HNote.Data.Interfaces;
using HNote.Data.Models;

namespace HNote.Shared
{
    public class UserDetailsViewModel : PageViewModel
    {
        private readonly IUserRepository userRepository;
        private readonly IValidationDialog validationDialog;
        private readonly UserDetailsValidator userDetailsValidator = new UserDetailsValidator();
        private System.IDisposable toast;

        private string name;
        private string email;
        private string company;
        private string vesselName;
        private string imoNumber;
        private string occupation;
        private string homeCountry;
        private bool onVessel;
        private bool notOnVessel;

        /// <summary>
        /// Setting OnVessel also sets NotOnVessel to its opposite and empties the other mode's
        /// fields: true clears Occupation and HomeCountry, false clears VesselName and ImoNumber.
        /// This runs even when the value does not change, since Set's result is not checked.
        /// </summary>
        public bool OnVessel
        {
            get
            {
                return this.onVessel;
            }

            set
            {
                Set(ref this.onVessel, value);
                NotOnVessel = !this.onVessel;
                if (this.onVessel)
                {
                    Occupation = string.Empty;
                    HomeCountry = string.Empty;
                }
                else
                {
                    VesselName = string.Empty;
                    ImoNumber = string.Empty;
                }
            }
        }

        /// <summary>
        /// Set by OnVessel in this class; setting it directly does not change OnVessel.
        /// </summary>
        public bool NotOnVessel
        {
            get
            {
                return this.notOnVessel;
            }

            set
            {
                Set(ref this.notOnVessel, value);
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }

            set 
            { 
                Set(ref this.name, value); 
            }
        }

        public string Email
        {
            get
            {
                return this.email;
            }

            set 
            { 
                Set(ref this.email, value); 
            }
        }

        public string Company
        {
            get
            {
                return this.company;
            }

            set 
            { 
                Set(ref this.company, value); 
            }
        }

        public string VesselName
        {
            get
            {
                return this.vesselName;
            }

            set 
            { 
                Set(ref this.vesselName, value); 
            }
        }

        public string ImoNumber
        {
            get
            {
                return this.imoNumber;
            }

            set 
            { 
                Set(ref this.imoNumber, value); 
            }
        }

        public string Occupation
        {
            get
            {
                return this.occupation;
            }

            set 
            { 
                Set(ref this.occupation, value); 
            }
        }

        public string HomeCountry
        {
            get
            {
                return this.homeCountry;
            }

            set 
            { 
                Set(ref this.homeCountry, value); 
            }
        }

        public UserDetailsViewModel(
            INavigationService navigationService,
            IUserRepository userRepository,
            IValidationDialog validationDialog)
            : base(navigationService)
        {
            if (userRepository == null)
            {
                throw new System.ArgumentNullException(nameof(userRepository));
            }

            if (validationDialog == null)
            {
                throw new System.ArgumentNullException(nameof(validationDialog));
            }

            this.userRepository = userRepository;
            this.validationDialog = validationDialog;

            Title = "Your Details";
            ShowSettingsCog = false;
            // Start runs during construction and waits on GetUserDetails through .Result, so the
            // fields hold the stored details once the constructor returns.
            this.Start();
        }

        private RelayCommand saveUserDetailsCommand;
        public RelayCommand SaveUserDetailsCommand
        {
            get
            {
                // The async lambda awaits OnSaveUserDetails inside a try, so an exception from
                // reading, validating or saving stops at the catch instead of leaving the command.
                return this.saveUserDetailsCommand ?? (this.saveUserDetailsCommand = new RelayCommand(
                    async () =>
                    {
                        try
                        {
                            await this.OnSaveUserDetails();
                        }
                        catch (System.Exception)
                        {
                            // The details stay unsaved and the page open, so the user can save again.
                        }
                    },
                    () => true));
            }
        }

        public void Start()
        {
            var userDetailsModel = this.userRepository.GetUserDetails().Result;
            // With no details saved yet, the back arrow is hidden until details have been saved
            // once.
            ShowBackArrow = this.userRepository.UserDetailsSaved;
            Name = userDetailsModel.Name;
            Email = userDetailsModel.Email;
            Company = userDetailsModel.Company;
            VesselName = userDetailsModel.VesselName;
            ImoNumber = userDetailsModel.ImoNumber;
            Occupation = userDetailsModel.Occupation;
            HomeCountry = userDetailsModel.HomeCountry;
            // OnVessel is set after the other fields, so its setter clears the loaded values of
            // the mode not in use; set earlier, those values would be refilled by the lines above.
            OnVessel = userDetailsModel.OnVessel;
        }

        /// <summary>
        /// Chooses the rule-set string from the model's OnVessel: common;vessel or common;land.
        /// Failure messages are joined, each after a newline, into one validation toast kept for
        /// OnDestroy.
        /// </summary>
        private bool Validate(UserDetailsModel userDetailsModel)
        {
            FluentValidation.Results.ValidationResult validationResult = null;

            if (userDetailsModel.OnVessel)
            {
                validationResult = this.userDetailsValidator.Validate(userDetailsModel, ruleSet: "common;vessel");
            }
            else
            {
                validationResult = this.userDetailsValidator.Validate(userDetailsModel, ruleSet: "common;land");
            }

            if (!validationResult.IsValid)
            {
                StringBuilder stringBuilder = new StringBuilder();
                foreach (FluentValidation.Results.ValidationFailure failure in validationResult.Errors)
                {
                    stringBuilder.Append(System.Environment.NewLine);
                    stringBuilder.Append(failure.ErrorMessage);
                }

                this.toast = this.validationDialog.Toast("Validation Errors:", stringBuilder.ToString());
            }

            return validationResult.IsValid;
        }

        /// <summary>
        /// Writes the page fields into the object GetUserDetails returns, validates it, and only
        /// then calls SaveUserDetails, which takes no argument. A failed validation shows the toast
        /// and saves nothing, though the fetched model already holds the edited values.
        /// </summary>
        private async Task OnSaveUserDetails()
        {
            // Read before saving so the branch below depends on whether details existed before
            // this save.
            var userDetailsSavedBefore = this.userRepository.UserDetailsSaved;
            var userDetailsModel = await this.userRepository.GetUserDetails();
            
            userDetailsModel.Name = this.Name;
            userDetailsModel.Email = this.Email;
            userDetailsModel.Company = this.Company;
            userDetailsModel.OnVessel = this.OnVessel;
            userDetailsModel.VesselName = this.VesselName;
            userDetailsModel.ImoNumber = this.ImoNumber;
            userDetailsModel.Occupation = this.Occupation;
            userDetailsModel.HomeCountry = this.HomeCountry;
            if (this.Validate(userDetailsModel))
            {
                await this.userRepository.SaveUserDetails();

                // A first save goes to SpringBoardPage; a later save returns to the previous page
                // and shows the back arrow.
                if (!userDetailsSavedBefore)
                {
                    NavigationService.NavigateTo("SpringBoardPage");
                }
                else
                {
                    NavigationService.GoBack();
                    ShowBackArrow = true;
                }
            }
        }

        /// <summary>
        /// Disposes the last validation toast, if one was shown.
        /// </summary>
        public void OnDestroy()
        {
            if (this.toast != null)
            {
                this.toast.Dispose();
            }
        }
    }
}
