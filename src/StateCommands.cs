/*
 * Declares the routed commands used by the email views, grouped by area: switching between states,
 * settings, and composing a letter. Each field is a static RoutedCommand with a name and an owner
 * type but no logic of its own. Executing one routes it through the element tree until a
 * CommandBinding registered for that exact instance handles it, so the code that raises a command
 * and the code that handles it must use the same field.
 */
using System.Windows.Input;

namespace Cyrofen.GoldenGate.Share.Email
{
    /// <summary>
    /// The comment "状态切换" means state switching; these three commands step forward, step back, or
    /// cancel.
    /// </summary>
    public class StateCommand    // 状态切换
    {
        public static RoutedCommand NextCommand = new RoutedCommand("NextCommand", typeof(StateCommand));
        public static RoutedCommand BackCommand = new RoutedCommand("BackCommand", typeof(StateCommand));
        public static RoutedCommand CancelCommand = new RoutedCommand("CancelCommand", typeof(StateCommand));
    }

    /// <summary>
    /// The comment "设置" means settings.
    /// </summary>
    public class SettingCommand  // 设置
    {
        /// <summary>
        /// This is a separate instance from EpistolizingCommand.RequestDataBindingCommand, even
        /// though the names match. A CommandBinding for one never receives the other.
        /// </summary>
        public static RoutedCommand RequestDataBindingCommand = new RoutedCommand("RequestDataBindingCommand", typeof(SettingCommand));
        /// <summary>
        /// Likewise, this is distinct from EpistolizingCommand.ClearDataReferenceCommand, so each
        /// view's binding must name the class it means.
        /// </summary>
        public static RoutedCommand ClearDataReferenceCommand = new RoutedCommand("ClearDataReferenceCommand", typeof(SettingCommand));
        public static RoutedCommand SetPasswordCommand = new RoutedCommand("SetPasswordCommand", typeof(SettingCommand));
        public static RoutedCommand GetPasswordCommand = new RoutedCommand("GetPasswordCommand", typeof(SettingCommand));
        public static RoutedCommand VanishLoginErrorWarningCommand = new RoutedCommand("VanishLoginErrorWarningCommand", typeof(SettingCommand));
    }

    /// <summary>
    /// The comment "发送邮件" means sending mail; these are the commands for the composing view.
    /// </summary>
    public class EpistolizingCommand // 发送邮件
    {
        /// <summary>
        /// Because the owner type is EpistolizingCommand, this command is told apart from
        /// SettingCommand's command of the same name.
        /// </summary>
        public static RoutedCommand RequestDataBindingCommand = new RoutedCommand("RequestDataBindingCommand", typeof(EpistolizingCommand));
        public static RoutedCommand AddReciverCommand = new RoutedCommand("AddReciverCommand", typeof(EpistolizingCommand));
        public static RoutedCommand RevealCandidateContactsCommand = new RoutedCommand("RevealCandidateContactsCommand", typeof(EpistolizingCommand));
        public static RoutedCommand DeleteEmbedCommand = new RoutedCommand("DeleteEmbedCommand", typeof(EpistolizingCommand));
        public static RoutedCommand LetterWidthChangedCommand = new RoutedCommand("LetterWidthChangedCommand", typeof(EpistolizingCommand));
        public static RoutedCommand DeleteSelectionTextCommand = new RoutedCommand("DeleteSelectionTextCommand", typeof(EpistolizingCommand));
        public static RoutedCommand ClearDataReferenceCommand = new RoutedCommand("ClearDataReferenceCommand", typeof(EpistolizingCommand));
        public static RoutedCommand SetFlowdocumentCommand = new RoutedCommand("SetFlowdocumentCommand", typeof(EpistolizingCommand));
        public static RoutedCommand SetCaretCommand = new RoutedCommand("SetCaretCommand", typeof(EpistolizingCommand));
        public static RoutedCommand SetContactsListCommand = new RoutedCommand("SetContactsListCommand", typeof(EpistolizingCommand));
        public static RoutedCommand SelectContactsUpCommand = new RoutedCommand("SelectContactsUpCommand", typeof(EpistolizingCommand));
        public static RoutedCommand SelectContactsDownCommand = new RoutedCommand("SelectContactsDownCommand", typeof(EpistolizingCommand));
        /// <summary>
        /// Like every command here, this one does whatever the handler bound to it does, and
        /// nothing if no binding handles it.
        /// </summary>
        public static RoutedCommand DoNothingCommand = new RoutedCommand("DoNothingCommand", typeof(EpistolizingCommand));
        public static RoutedCommand ReceiverUpKeyCommand = new RoutedCommand("ReceiverUpKeyCommand", typeof(EpistolizingCommand));
        public static RoutedCommand ReceiverDownKeyCommand = new RoutedCommand("ReceiverDownKeyCommand", typeof(EpistolizingCommand));
        public static RoutedCommand DeleteAttachCommand = new RoutedCommand("DeleteAttachCommand", typeof(EpistolizingCommand));
        public static RoutedCommand RequestNonFrameworkElementBindingCommand = new RoutedCommand("RequestNonFrameworkElementBindingCommand", typeof(EpistolizingCommand));
    }
}
