/*
 * The first state of the email share flow. It shows no view of its own, and Enter, Back and Cancel
 * do nothing but return 1. CanNext lets the flow move on only when EngineModel reports a network,
 * and it shows an error message when none is found. Next switches the StateController to
 * "SettingState" with only the panel visible in the tray.
 */
using System.Windows;
using System.Windows.Controls;
using Cyrofen.GoldenGate.PluginCommon;

namespace Cyrofen.GoldenGate.Share.Email
{
    public class InitialState : IState
    {
        #region Constructor
        public InitialState(StateController statecontroller, Model model)
        {
            this.stateController = statecontroller;
            this.model = model;
        }
        #endregion

        #region Implementation of IState
        public int Enter()
        {
            return 1;
        }
        public int Next()
        {
            this.stateController.SetState("SettingState", WorkspaceTrayState.PanelVisibleOnly);
            return 1;
        }
        public int Back()
        {
            return 1;
        }
        public int Cancel()
        {
            return 1;
        }

        public bool CanNext()
        {
            bool result = EngineModel.GetInstance().CheckNetwork();
            // Each failed check opens its own error dialog, so every blocked attempt gives one
            // message.
            if (!result)
            {
                model.ShowMessage(ResourceLoader.LoadString("NoNetworkAvailable"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return result;
        }

        public UserControl GetStateView()
        {
            return null;
        }
        #endregion

        #region Field
        StateController stateController;
        Model model;
        #endregion

    }
}
