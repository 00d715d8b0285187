/*
 * Code-behind for a WPF user control that shows mail settings: a service provider list, account
 * and password fields, embed or attach choice, photo size, warnings and a Next button. On its
 * first Loaded event it sends one routed command per control property, asking for a binding to a
 * named source property. It also registers handlers for a set-password command and a
 * clear-bindings command. The password box is fed through commands in both directions, because
 * PasswordBox.Password cannot be data bound. The clear command undoes the bindings and handler
 * wiring. A small argument class carries an option name together with data that can be changed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Shapes;


using Cyrofen.GoldenGate.Share;

namespace Cyrofen.GoldenGate.Share.Email.View
{
	/// <summary>
	/// Interaction logic for SettingView.xaml
	/// </summary>
	public partial class SettingView : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Guards the one-time setup in SettingView_Loaded. It also makes
		/// _accountText_IsVisibleChanged ignore visibility changes that happen before that setup
		/// has run.
		/// </summary>
		private bool initialized;

		public SettingView()
		{

			// Any exception thrown while the XAML is built or the handlers are wired is passed on to
			// the caller, so no partly wired control is returned.
			try
			{
				initialized = false;
				this.InitializeComponent();
				// Handlers are attached after InitializeComponent because the named control fields
				// are only assigned by that call.
				this.Loaded += new RoutedEventHandler(SettingView_Loaded);
				_passwordText.GotFocus += new RoutedEventHandler(_passwordText_GotFocus);
				_passwordText.PasswordChanged += new RoutedEventHandler(_passwordText_PasswordChanged);
				_accountText.TextChanged += new TextChangedEventHandler(_accountText_TextChanged);
				_accountText.IsVisibleChanged += new DependencyPropertyChangedEventHandler(_accountText_IsVisibleChanged);
			}
			catch (Exception e)
			{
				String errorMsg = e.Message;
				throw;
			}
		}


		private void SettingView_Loaded(object sender, RoutedEventArgs e)
		{
			// Loaded can fire again each time the control is put back into a visual tree. Without
			// the flag, every reload would request duplicate bindings and add duplicate command
			// bindings.
			if (!initialized)
			{
				// The sender of this control's own Loaded handler is the control itself, so every
				// request is executed with this view as its target.
				IInputElement target = sender as IInputElement;

				// Each BindingParameter gives the dependency property to bind, the source property
				// name, the binding mode and the element to bind it on.
				SettingCommand.RequestDataBindingCommand.Execute(new BindingParameter(ContentControl.VisibilityProperty, "MailSettingPanelVisibility", BindingMode.OneWay, _MailSetting), target);
				SettingCommand.RequestDataBindingCommand.Execute(new BindingParameter(ContentControl.VisibilityProperty, "AccountPanelVisibility", BindingMode.OneWay, _Account), target);

				SettingCommand.RequestDataBindingCommand.Execute(new BindingParameter(ListBox.ItemsSourceProperty, "ServiceProviderList", BindingMode.TwoWay, _providerList), target);
				SettingCommand.RequestDataBindingCommand.Execute(new BindingParameter(ListBox.SelectedItemProperty, "SelectedMailService", BindingMode.TwoWay, _providerList), target);

				SettingCommand.RequestDataBindingCommand.Execute(new BindingParameter(TextBox.TextProperty, "Account", BindingMode.TwoWay, _accountText), target);
				
				SettingCommand.RequestDataBindingCommand.Execute(new BindingParameter(CheckBox.IsCheckedProperty, "IsRememberChecked", BindingMode.TwoWay, _rememberChx), target);


				// The two radio buttons are bound to two separate boolean source properties rather
				// than to one shared value.
				SettingCommand.RequestDataBindingCommand.Execute(new BindingParameter(RadioButton.IsCheckedProperty, "IsEmbedChecked", BindingMode.TwoWay, Embedded), target);
				SettingCommand.RequestDataBindingCommand.Execute(new BindingParameter(RadioButton.IsCheckedProperty, "IsAttachChecked", BindingMode.TwoWay, Attachment), target);

				// ListBox is used here only to name the inherited ItemsSource and SelectedItem
				// properties. Those are the same DependencyProperty objects for any Selector, so
				// they also apply to _photoSizeCbx.
				SettingCommand.RequestDataBindingCommand.Execute(new BindingParameter(ListBox.ItemsSourceProperty, "ResizedDimensionList", BindingMode.TwoWay, _photoSizeCbx), target);
				SettingCommand.RequestDataBindingCommand.Execute(new BindingParameter(ListBox.SelectedItemProperty, "SelectedResizedDimension", BindingMode.TwoWay, _photoSizeCbx), target);

				// Rectangle.VisibilityProperty and TextBlock.VisibilityProperty are both
				// UIElement.VisibilityProperty.
				SettingCommand.RequestDataBindingCommand.Execute(new BindingParameter(Rectangle.VisibilityProperty, "AccountWarningVisibility", BindingMode.TwoWay, Warning_UserName), target);
				SettingCommand.RequestDataBindingCommand.Execute(new BindingParameter(Rectangle.VisibilityProperty, "PasswordWarningVisibility", BindingMode.TwoWay, Warning_PassWord), target);
				SettingCommand.RequestDataBindingCommand.Execute(new BindingParameter(TextBlock.VisibilityProperty, "WarningMessageVisibility", BindingMode.TwoWay, Warning_Message), target);
				SettingCommand.RequestDataBindingCommand.Execute(new BindingParameter(TextBlock.TextProperty, "WarningMessage", BindingMode.TwoWay, Warning_Message), target);

				SettingCommand.RequestDataBindingCommand.Execute(new BindingParameter(Popup.IsOpenProperty, "IsWarningPopupOpened", BindingMode.TwoWay, WarningMessagePopup), target);
				
				SettingCommand.RequestDataBindingCommand.Execute(new BindingParameter(TextBlock.VisibilityProperty, "EstimatedMailSizeVisibility", BindingMode.TwoWay, TEXTBLOCK_EstimatedMailSize), target);
				SettingCommand.RequestDataBindingCommand.Execute(new BindingParameter(TextBlock.TextProperty, "EstimatedMailSize", BindingMode.TwoWay, TEXTBLOCK_EstimatedMailSize), target);
				SettingCommand.RequestDataBindingCommand.Execute(new BindingParameter(Button.ContentProperty, "NextButtonText", BindingMode.OneWay, _next), target);
				SettingCommand.RequestDataBindingCommand.Execute(new BindingParameter(Button.ToolTipProperty, "NextButtonToolTip", BindingMode.OneWay, _next), target);


				// These command bindings are added inside the guard, so each command gets exactly
				// one handler on this view.
				CommandBinding setPasswordCommand = new CommandBinding(SettingCommand.SetPasswordCommand);
				setPasswordCommand.Executed += new ExecutedRoutedEventHandler(SetPasswordCommand_Executed);
				this.CommandBindings.Add(setPasswordCommand);
				CommandBinding clearDataReferenceCommand = new CommandBinding(SettingCommand.ClearDataReferenceCommand);
				clearDataReferenceCommand.Executed += new ExecutedRoutedEventHandler(ClearDataReferenceCommand_Executed);
				this.CommandBindings.Add(clearDataReferenceCommand);

				initialized = true;
			}

			// Runs on every load, outside the guard, so the provider list takes focus even when
			// the view is reloaded.
			_providerList.Focus();
		}

		private void SetPasswordCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			String password = e.Parameter as String;
			// Setting Password raises PasswordChanged, so the value is sent straight back through
			// GetPasswordCommand.
			_passwordText.Password = password;
		}

		private void ClearDataReferenceCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Clears exactly the elements that bindings were requested for in SettingView_Loaded.
			// _passwordText is not cleared because it never had a binding requested.
			BindingOperations.ClearAllBindings(_MailSetting);
			BindingOperations.ClearAllBindings(_Account);
			BindingOperations.ClearAllBindings(_providerList);
			BindingOperations.ClearAllBindings(_accountText);
			BindingOperations.ClearAllBindings(_next);
			BindingOperations.ClearAllBindings(_rememberChx);
			BindingOperations.ClearAllBindings(Embedded);
			BindingOperations.ClearAllBindings(Attachment);
			BindingOperations.ClearAllBindings(_photoSizeCbx);
			BindingOperations.ClearAllBindings(Warning_UserName);
			BindingOperations.ClearAllBindings(Warning_PassWord);
			BindingOperations.ClearAllBindings(Warning_Message);
			BindingOperations.ClearAllBindings(WarningMessagePopup);
			BindingOperations.ClearAllBindings(TEXTBLOCK_EstimatedMailSize);
			// Removing a new delegate instance works because delegates compare equal when they
			// have the same target and method. Once this handler is detached, a later reload runs
			// neither the setup nor the focus step.
			this.Loaded -= new RoutedEventHandler(SettingView_Loaded);
			_accountText.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(_accountText_IsVisibleChanged);
			_passwordText.PasswordChanged -= new RoutedEventHandler(_passwordText_PasswordChanged);
			_accountText.TextChanged -= new TextChangedEventHandler(_accountText_TextChanged);

			// After this, SetPasswordCommand and ClearDataReferenceCommand no longer find a
			// handler on this view.
			this.CommandBindings.Clear();
		}

		private void SetFocusOnControlCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			String password = e.Parameter as String;
			_passwordText.Password = password;
		}

		private void _passwordText_GotFocus(object sender, RoutedEventArgs e)
		{
			// Selecting the whole password on focus lets typing replace the stored value instead
			// of adding to it.
			_passwordText.SelectAll();
		}

		private void _passwordText_PasswordChanged(object sender, RoutedEventArgs e)
		{
			// Sends the full plain-text password on every change, with the password box as the
			// command target.
			SettingCommand.GetPasswordCommand.Execute(_passwordText.Password, sender as IInputElement);
		}

		private void _accountText_TextChanged(object sender, TextChangedEventArgs e)
		{
			//Remove warning image when textbox is empty
			if (_accountText.Text.Length == 0 && _Account.Visibility == Visibility.Visible)
			{
				SettingCommand.VanishLoginErrorWarningCommand.Execute("Account", sender as IInputElement);
			}
		}

		private void Next_Click(object sender, RoutedEventArgs e)
		{
			// The Next button itself is passed as the parameter.
			StateCommand.NextCommand.Execute(_next, sender as IInputElement);
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			StateCommand.CancelCommand.Execute(null, sender as IInputElement);
		}

		private void _accountText_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (!initialized)
				return;

			// The IsVisible value comes in boxed, so the cast is needed. Focus moves to the
			// account box only when it becomes visible, not when it is hidden.
			bool newValue = (bool)e.NewValue;
			if (newValue)
			{
				this._accountText.Focus();
			}
		}

	}
}

namespace Cyrofen.GoldenGate.Share.Email
{
	/// <summary>
	/// Does not derive from EventArgs. OptionName is fixed at construction, while OptionData has a
	/// setter, so any holder of the same instance can replace the data and the creator will see the
	/// new value.
	/// </summary>
	public class GetConvertOptionsEventArgs
	{
		/// <summary>
		/// The empty-string default is always overwritten by the constructor, which may also store
		/// null.
		/// </summary>
		private string optionName = "";
		private object optionData;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="optionName">Option name.</param>
		/// <param name="optionData">Options data.</param>
		public GetConvertOptionsEventArgs(string optionName, object optionData)
		{
			this.optionName = optionName;
			this.optionData = optionData;
		}

		/// <summary>
		/// Gets the option name.
		/// </summary>
		public string OptionName
		{
			get
			{
				return optionName;
			}
		}
		/// <summary>
		/// Gets or sets the option data.
		/// </summary>
		public object OptionData
		{
			get
			{
				return optionData;
			}
			set
			{
				optionData = value;
			}
		}
	}



}
