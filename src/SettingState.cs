using Cyrofen.GoldenGate.SharedUI;

namespace Cyrofen.GoldenGate.Share.Email
{
    using System.Windows.Controls;
    
    /// <summary>
    /// Show the view to user to setting current data. On Enter, its model's data will be loaded into view
    /// for user to review or change. For showing the UI,
    /// it needs a view component to show and will be created In constructor.
    /// </summary>
    public class SettingState : IState
    {   
        /// <summary>
        /// Guide the state's transition
        /// </summary>
        private StateController stateController;

        /// <summary>
        /// Setting statte's view
        /// </summary>
        private System.Windows.Controls.UserControl view;

        /// <summary>
        /// setting stat'es viewmodel
        /// </summary>
        private SettingViewModel viewModel;

        /// <summary>
        /// For getting model's info to load to view
        /// </summary>
        private Model model;

        /// <summary>
        /// to determin whether the state is enterd
        /// </summary>
        private bool entered = false;

        /// <summary>
        /// Initializes a new instance of SettingState class.
        /// </summary>
        /// <param name="statecontroller">for controlling state transition</param>
        /// <param name="model">for user of viewmodel to access the data</param>
        public SettingState(StateController statecontroller, Model model)
        {
            // Holds the controller so Next and Cancel can switch states or end the project; this
            // state never switches on its own otherwise.
            stateController = statecontroller;
            this.model = model;
            this.view = new Cyrofen.GoldenGate.Share.Email.View.SettingView();
            // The view model gets the view and the shared model; the same model instance is what
            // the other states read from, so settings written here are visible there.
            this.viewModel = new SettingViewModel(view, this.model);
            view.DataContext = this.viewModel;
        }
        
        /// <summary>
        /// Actions to take on entering to setting state
        /// </summary>
        /// <returns>Returns 1 when entering state successfully.</returns>
        public int Enter()
        {
            // Loads the model's current settings into the view each time the state is entered, so
            // a return to this state shows the latest values.
            this.viewModel.PrepareDataForView();

            entered = true;

            return 1;
        }
                
        /// <summary>
        /// Actions to take on pressing Next button
        /// </summary>
        /// <returns>Returns 1 when entering state successfully.</returns>
        public int Next()
        {
            // Next does nothing until Enter has run, since the view has not been filled with model
            // data before that.
            if (!entered)
            {
                return 0;
            }

            TraceEx.WriteLine(
                @"Start this.viewModel.PrepareDataForDataModel();",
                ResourceLoader.LoadString("ProjectTitle"));
            // The view's values must be copied into the model before the messenger is created,
            // because the messenger is built from the model's settings.
            this.viewModel.PrepareDataForDataModel();

            TraceEx.WriteLine(
                @"End this.viewModel.PrepareDataForDataModel();",
                ResourceLoader.LoadString("ProjectTitle"));

            TraceEx.WriteLine(
               @"Start this.model.CreateMessengerInstance();",
               ResourceLoader.LoadString("ProjectTitle"));

            this.model.CreateMessengerInstance();

            TraceEx.WriteLine(
                @"End this.model.CreateMessengerInstance();",
                ResourceLoader.LoadString("ProjectTitle"));

            // A null messenger means the chosen service could not be set up; the user stays in
            // this state and sees the error in the view.
            if (this.model.Messenger == null)
            {

                TraceEx.WriteLine(
                  @"Start this.viewModel.RevealErrorWithUI();",
                  ResourceLoader.LoadString("ProjectTitle"));

                this.viewModel.RevealErrorWithUI();

                TraceEx.WriteLine(
                    @"End this.viewModel.RevealErrorWithUI();",
                    ResourceLoader.LoadString("ProjectTitle"));

                return 0;
            }

            TraceEx.WriteLine(
                @"Start this.viewModel.RegisterCurrentSetting();",
                ResourceLoader.LoadString("ProjectTitle"));

            // The setting is registered only once the messenger exists, so a failed service choice
            // is not stored.
            this.viewModel.RegisterCurrentSetting();

            TraceEx.WriteLine(
                @"End this.viewModel.RegisterCurrentSetting();",
                ResourceLoader.LoadString("ProjectTitle"));

            //if current work space is empty, then return and require user to add data
            if (model.IsWorkspaceEmpty)
            {
                // With nothing in the workspace there is nothing to mail, so the user is sent to
                // add media first.
                this.stateController.SetState("AddingState", PluginCommon.WorkspaceTrayState.e_AddingMedia);
                this.viewModel.ReleaseDataReference();
                return 1;
            }

            if (!model.ChangeToEpistolizingView(true))
            {
                return 0;
            }

            // Only SMTP lets the user write the message in a separate state; every other service
            // sends at once from here.
            if (this.model.Messenger is SMTPMessenger)
            {
                this.stateController.SetState("EpistolizingState", PluginCommon.WorkspaceTrayState.e_EditingMedia);
                this.viewModel.ReleaseDataReference();
                return 1;
            }
            else
            {
                if (!model.Messenger.Initialize())
                {
                    // On a failed start or send the adding list is put back, so the user's items
                    // are not lost and the step can be retried.
                    model.RevertOriginalAddingList();
                    model.ShowMessage(model.Messenger.LastErrorMessage, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    return 0;
                }

                if (!model.Messenger.SendMail(null))
                {
                    model.RevertOriginalAddingList();
                    model.ShowMessage(model.Messenger.LastErrorMessage, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    return 0;
                }

                // Waits one second after a successful send before the project is closed.
                System.Threading.Thread.Sleep(1000);

                this.viewModel.ReleaseDataReference();

                this.stateController.EndProject();

                return 1;
            }
        }
        
        /// <summary>
        /// Actions to take on pressing Back button.
        /// </summary>
        /// <returns>Returns 1 if Back button is successfully pressed</returns>
        public int Back()
        {
            return 1;
        }

        /// <summary>
        /// Actions to take on pressing Cancel button.
        /// </summary>
        /// <returns>Returns 1 if Cancel is successfully pressed</returns>
        public int Cancel()
        {
            // Cancel still stores the current setting, so a choice made here is kept even when the
            // user leaves without sending.
            this.viewModel.RegisterCurrentSetting();
            this.viewModel.ReleaseDataReference();
            return 1;
        }
        
        /// <summary>
        /// Verify whether the state can go to next. Let the forward button enable or disable
        /// </summary>
        /// <returns>Return true if the current state can go to next. False if the current 
        /// state cannot go to next.
        /// </returns>
        public bool CanNext()
        {
            // The Next button is enabled only while the view's data passes its own check.
            return this.viewModel.VerifyDataOfView();
        }

        /// <summary>
        /// Get the view of the state.
        /// </summary>
        /// <returns>The view of this state.</returns>
        public System.Windows.Controls.UserControl GetStateView()
        {
            return this.view;
        }
    }         
}
