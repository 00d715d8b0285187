/*
 * Runs the email plugin's page flow as a state machine. The constructor creates the engine model
 * and the ExternalService singleton, registers four named states over a shared Model and starts at
 * InitialState. It routes the tray header buttons and the Next, Back and Cancel keyboard commands
 * to whichever state is current. SetState swaps the current state and navigates to its view, and
 * each completed navigation calls Enter on that state. CleanProject unhooks the handlers, closes
 * the model and deletes both singletons, so ExternalService.GetInstance returns null afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

using Google.GData.Client;
using Google.GData.Contacts;
using Google.GData.Extensions;

using System.Windows;
using AppFramework;
using Cyrofen.GoldenGate.PluginCommon;

namespace Cyrofen.GoldenGate.Share.Email
{
    public class StateController
    {
        /// <summary>
        /// Shared by all four states, each of which is built with this controller and this model.
        /// </summary>
        Model model;
        /// <summary>
        /// Keys are the names passed to SetState, and an unknown key throws inside SetState, where
        /// it is caught.
        /// </summary>
        IDictionary<string, IState> states = new Dictionary<string, IState>();
        IState currentState;
        /// <summary>
        /// Set to true when the user confirms cancel or StartProject cannot advance, in both cases
        /// before the plugin is aborted.
        /// </summary>
        bool exitFromPlugin;
        public bool ExitFromPlugin
        {
            get { return exitFromPlugin; }
        }


        public StateController(MediaPluginBase pluginBase)
        {
            // Both singletons must exist before the GetInstance calls below, and building a second
            // controller without CleanProject trips ExternalService's assert.
            EngineModel.CreateInstance();                       //Engine Model's Initializing.

            ExternalService.CreateInstance(pluginBase);           //Via this singleton, you can service the invocation to do something.

            ExternalService.GetInstance().ApplicationService.BusyCursor.Show();

            model = new Model();
            

            // Appending states to state dictionary manually
            states.Add(@"InitialState",     new InitialState(this, model));
            states.Add(@"SettingState",     new SettingState(this, model));
            states.Add(@"AddingState",      new AddingState(this, model));
            states.Add(@"EpistolizingState",new EpistolizingState(this, model));
            


            // Initial current State
            currentState = states[@"InitialState"];


            #region Change Cancel-Button's click handler
            // Header actions are positional: index 0 is taken as Cancel and index 1 as Next, and
            // both are rewired only when at least two exist.
            if (ExternalService.GetInstance().ApplicationService.WorkspaceController.TrayHeaderActions.Count >= 2)
            {
                IActionItem actionCancel = ExternalService.GetInstance().ApplicationService.WorkspaceController.TrayHeaderActions[0];
                // Clearing the description drops the cancel tooltip, and the click now goes
                // through the confirmation dialog in CancelCommand_Executed.
                actionCancel.Description = null;
                actionCancel.ClickHandler = new System.EventHandler(WorkspaceController_CancelClicked);

                IActionItem nextAction = ExternalService.GetInstance().ApplicationService.WorkspaceController.TrayHeaderActions[1];
                nextAction.Description = ResourceLoader.LoadString("AddingPageNextButtonToolTip");
                nextAction.Title = ResourceLoader.LoadString("GoToEditMail");
                nextAction.ClickHandler = new System.EventHandler(WorkspaceController_NextClicked);
            }
            #endregion

            #region Bind Keyboard's command

            System.Windows.Input.CommandBinding commandBinding = null;

            // Next Command
            commandBinding = new System.Windows.Input.CommandBinding(StateCommand.NextCommand);
            // One CommandBinding instance is shared by every state view, and states whose view is
            // null get no binding.
            commandBinding.Executed += NextCommand_Executed;
            commandBinding.CanExecute += NextCommand_CanExecute;
            foreach (var stateItem in states)
            {
                if (stateItem.Value.GetStateView() != null)
                {
                    stateItem.Value.GetStateView().CommandBindings.Add(commandBinding);
                }
            }
            
            // Back Command
            commandBinding = new System.Windows.Input.CommandBinding(StateCommand.BackCommand);
            // No CanExecute handler is attached, so WPF treats Back as always executable wherever
            // this binding is found.
            commandBinding.Executed += BackCommand_Executed;
            foreach (var stateItem in states)
            {
                if (stateItem.Value.GetStateView() != null)
                {
                    stateItem.Value.GetStateView().CommandBindings.Add(commandBinding);
                }
            }


            // Cancel Command
            commandBinding = new System.Windows.Input.CommandBinding(StateCommand.CancelCommand);
            commandBinding.Executed += CancelCommand_Executed;
            foreach (var stateItem in states)
            {
                if (stateItem.Value.GetStateView() != null)
                {
                    stateItem.Value.GetStateView().CommandBindings.Add(commandBinding);
                }
            }

            commandBinding = null;


            #endregion
            

            //bind Navigation.
            ExternalService.GetInstance().ApplicationService.NavigateStarted += new NavigateEventHandler(NextView_NavigateStarted);
            // A state is entered only through this event, after SetState has navigated to its
            // view.
            ExternalService.GetInstance().ApplicationService.NavigateCompleted += new NavigateEventHandler(NextView_NavigateCompleted);

            // hide navigator
            ExternalService.GetInstance().ApplicationService.WorkspaceController.FilterMode = MediaFilterMode.None;

            
            //Close BusyCursor.
            ExternalService.GetInstance().ApplicationService.BusyCursor.Close();

            
            // Blocks the calling thread for one second before the main window is activated.
            System.Threading.Thread.Sleep(1000);

            System.Windows.Application.Current.MainWindow.Activate();
        }
        
        void NextView_NavigateCompleted(object sender, NavigateEventArgs args)
        {
            // This is the state SetState just assigned, since SetState sets currentState before
            // calling Navigate.
            currentState.Enter();
        }

        void NextView_NavigateStarted(object sender, NavigateEventArgs args)
        {
        }


        // Please don't call System.Windows.Window.Close() function within this function
        void CancelCommand_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            MessageBoxResult result = model.ShowMessage(ResourceLoader.LoadString("ConfirmCloseAP"), MessageBoxButton.YesNo, MessageBoxImage.Question);

            switch (result)
            {
                // Yes and OK both confirm, and any other result, No included, leaves the plugin
                // open.
                case MessageBoxResult.Yes:
                case MessageBoxResult.OK:
                    // Set before Cancel and Abort run, so ExitFromPlugin already reads true while
                    // they execute.
                    exitFromPlugin = true;
                    currentState.Cancel();
                    ExternalService.GetInstance().PluginService.Abort();
                   
                    break;

                case MessageBoxResult.No:
                    break;
            }
        }

        void BackCommand_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
        }

        void BackCommand_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            currentState.Back();
        }

        void NextCommand_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = currentState.CanNext();
        }

        void NextCommand_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            currentState.Next();
        }

        // Next button of Header in Workspace Tray
        void WorkspaceController_NextClicked(object sender, EventArgs e)
        {
            if (currentState.CanNext())
                currentState.Next();
        }

        // Cancel button of Header in Workspace Tray
        void WorkspaceController_CancelClicked(object sender, EventArgs e)
        {
            // CancelCommand_Executed never reads its event args, so passing null is harmless.
            CancelCommand_Executed(sender, null);
        }

        /// <summary>
        /// Plug-in Plumbing overrides below
        /// </summary>
        #region Plug-in Plumbing overrides

        public void StartProject()
        {
            // If the current state cannot advance, the plugin aborts rather than staying on that
            // page.
            if (currentState.CanNext())
                currentState.Next();
            else
            {
                exitFromPlugin = true;
                ExternalService.GetInstance().PluginService.Abort();
            }
        }

        public void SetState(string stateIndex, WorkspaceTrayState trayState)
        {
            try
            {
                //UI, state maintaining.
                currentState = this.states[stateIndex];
                // currentState is replaced before Navigate, so a failed Navigate still leaves the
                // new state current, while a missing key throws before the assignment and keeps
                // the old one.
                ExternalService.GetInstance().ApplicationService.Navigate(currentState.GetStateView(), trayState);
            }
            catch (Exception ex)
            {
                string message = ex.Message;
            }
        }

        public void EndProject()
        {
            ExternalService.GetInstance().PluginService.Close();
        }

        public void CleanProject()
        {
            try
            {
                // Removing a freshly built delegate works because delegate equality compares
                // target and method, so these detach the handlers added in the constructor.
                ExternalService.GetInstance().ApplicationService.NavigateStarted -= new NavigateEventHandler(NextView_NavigateStarted);
                ExternalService.GetInstance().ApplicationService.NavigateCompleted -= new NavigateEventHandler(NextView_NavigateCompleted);

                if (ExternalService.GetInstance().ApplicationService.WorkspaceController.TrayHeaderActions.Count >= 2)
                {
                    // Detaches the tray click handlers set in the constructor, under the same
                    // check for at least two actions.
                    ExternalService.GetInstance().ApplicationService.WorkspaceController.TrayHeaderActions[0].ClickHandler = null;
                    ExternalService.GetInstance().ApplicationService.WorkspaceController.TrayHeaderActions[1].ClickHandler = null;
                }

                // CleanProject must be the last call on this controller, because states, model and
                // currentState are nulled here.
                states.Clear();
                states = null;

                model.Close();
                model = null;

                currentState = null;

                // Deleting ExternalService lets a new StateController create it again without
                // tripping its assert.
                ExternalService.DeleteInstance();
                EngineModel.DeleteInstance();

                
            }
            catch (NullReferenceException e)
            {
                // A NullReferenceException is printed and shown to the user, while any other
                // exception is only traced.
                Console.WriteLine("{0} Caught exception #1.", e);

                MessageBox.Show(e.Message);
            }
            catch (Exception e)
            {
                SharedUI.TraceEx.WriteLine(string.Format("Fail on StateController.Close(): {0}", e.Message));
            }
            finally
            {
                Console.WriteLine("Executing finally block.");
            }
        }

        #endregion

    }
}
