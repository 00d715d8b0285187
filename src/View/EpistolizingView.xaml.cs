/*
 * Code-behind for an e-mail composing view. It turns button clicks, receiver typing and body edits
 * into routed commands raised on the view, and it handles commands that set the contacts list, the
 * body document and the caret, or tear the view down. Bindings are requested, not made: on the
 * first Loaded each control property is passed with a source path and mode to
 * RequestDataBindingCommand. The contacts popup and its list are driven from the receiver box by
 * typing, Up/Down keys and mouse clicks. ClearDataReferenceCommand undoes the bindings,
 * subscriptions and command bindings set up by the constructor and Loaded.
 */
using System;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;

namespace Cyrofen.GoldenGate.Share.Email.View
{
    public partial class EpistolizingView : UserControl
    {
        /// <summary>
        /// Set at the end of the first Loaded pass so bindings, command and key bindings are added
        /// once. WPF raises Loaded again each time the control re-enters the visual tree.
        /// </summary>
        private bool componentInitialized;
        /// <summary>
        /// False after keyboard navigation in the contacts list; the next mouse move then reapplies
        /// the item style and sets it true, so later moves do nothing.
        /// </summary>
        private bool listBoxItemGetMousFocus;

        public EpistolizingView()
        {
            this.InitializeComponent();

            this.Loaded +=new RoutedEventHandler(EpistolizingView_Loaded);
            x_contactsWindow.MouseUp += new MouseButtonEventHandler(x_contactsWindow_MouseUp);
            x_contacts.MouseMove += new MouseEventHandler(x_contacts_MouseMove);
            x_Receiver.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(x_Receiver_LostKeyboardFocus);
            x_Receiver.TextChanged += new TextChangedEventHandler(x_Receiver_TextChanged);
            x_back.Click += new RoutedEventHandler(x_back_Click);
            x_cancel.Click += new RoutedEventHandler(x_cancel_Click);
            x_next.Click += new RoutedEventHandler(x_next_Click);
            x_Body.Loaded += new RoutedEventHandler(x_Body_Loaded);
            x_Body.TextChanged += new TextChangedEventHandler(x_Body_TextChanged);         

            // These four command bindings are registered at construction, so they are handled even
            // before the first Loaded; the rest wait for Loaded.
            CommandBinding cb = null;
            cb = new CommandBinding(EpistolizingCommand.SetCaretCommand);
            cb.Executed += new ExecutedRoutedEventHandler(SetCaretCommand_Executed);
            this.CommandBindings.Add(cb);

            cb = new CommandBinding(EpistolizingCommand.SetContactsListCommand);
            cb.Executed += new ExecutedRoutedEventHandler(SetContactsListCommand_Executed);
            this.CommandBindings.Add(cb);

            cb = new CommandBinding(EpistolizingCommand.ClearDataReferenceCommand);
            cb.Executed += new ExecutedRoutedEventHandler(ClearDataReferenceCommand_Executed);
            this.CommandBindings.Add(cb);

            cb = new CommandBinding(EpistolizingCommand.SetFlowdocumentCommand);
            cb.Executed += new ExecutedRoutedEventHandler(SetFlowdocumentCommand_Executed);
            this.CommandBindings.Add(cb);
        }

        private void EpistolizingView_Loaded(object sender, RoutedEventArgs e)
        {
            if (!this.componentInitialized)
            {
#region DataBinding to ViewModel

                // Each call raises the request on the view itself and lets it bubble. Whichever
                // ancestor handles RequestDataBindingCommand creates the binding from the
                // property, source path, mode and target element given here.
                EpistolizingCommand.RequestDataBindingCommand.Execute(new BindingParameter(
                    Button.VisibilityProperty, "BackButtonVisibility", BindingMode.TwoWay, x_back), sender as IInputElement);
                EpistolizingCommand.RequestDataBindingCommand.Execute(new BindingParameter(
                    TextBox.TextProperty, "To", BindingMode.TwoWay, x_Receiver), sender as IInputElement);
                EpistolizingCommand.RequestDataBindingCommand.Execute(new BindingParameter(
                    ListBox.SelectedItemProperty, "SelectedTo", BindingMode.OneWayToSource, x_contacts), sender as IInputElement);
                EpistolizingCommand.RequestDataBindingCommand.Execute(new BindingParameter(
                    Popup.IsOpenProperty, "IsToCandidateWindowPopedup", BindingMode.TwoWay, x_contactsWindow), sender as IInputElement);
                EpistolizingCommand.RequestDataBindingCommand.Execute(new BindingParameter(
                    TextBox.TextProperty, "Subject", BindingMode.TwoWay, x_Subject), sender as IInputElement);
                EpistolizingCommand.RequestDataBindingCommand.Execute(new BindingParameter(
                    ListBox.ItemsSourceProperty, "AttachmentList", BindingMode.TwoWay, Preview_Attach), sender as IInputElement);
                EpistolizingCommand.RequestDataBindingCommand.Execute(new BindingParameter(
                    ListBox.SelectedItemProperty, "SelectedAttachment", BindingMode.TwoWay, Preview_Attach), sender as IInputElement);
                EpistolizingCommand.RequestDataBindingCommand.Execute(new BindingParameter(
                    TextBlock.TextProperty, "MailSizeInfo", BindingMode.TwoWay, MAILSIZE_TEXTBOX), sender as IInputElement);
                EpistolizingCommand.RequestDataBindingCommand.Execute(new BindingParameter(
                    UIElement.VisibilityProperty, "SizeExceededWarningVisibility", BindingMode.TwoWay, Warning_MailSize), sender as IInputElement);
                EpistolizingCommand.RequestDataBindingCommand.Execute(new BindingParameter(
                    ContentControl.ContentProperty, "NextButtonText", BindingMode.TwoWay, x_next), sender as IInputElement);
                EpistolizingCommand.RequestDataBindingCommand.Execute(new BindingParameter(
                    UIElement.IsEnabledProperty, "IsNextButtonEnabled", BindingMode.TwoWay, x_next), sender as IInputElement);
                EpistolizingCommand.RequestDataBindingCommand.Execute(new BindingParameter(
                    UIElement.VisibilityProperty, "AttachmentPanelVisibility", BindingMode.TwoWay, Preview_Attach_Border), sender as IInputElement);
                // Command bindings on the view catch these commands when they bubble up from the
                // contacts list and the receiver box, where the key bindings below raise them.
                CommandBinding cb = null;
                cb = new CommandBinding(EpistolizingCommand.SelectContactsUpCommand);
                cb.Executed += new ExecutedRoutedEventHandler(SelectContactsUpCommand_Executed);
                this.CommandBindings.Add(cb);

                cb = new CommandBinding(EpistolizingCommand.SelectContactsDownCommand);
                cb.Executed += new ExecutedRoutedEventHandler(SelectContactsDownCommand_Executed);
                this.CommandBindings.Add(cb);

                cb = new CommandBinding(EpistolizingCommand.DoNothingCommand);
                cb.Executed += new ExecutedRoutedEventHandler(DoNothingCommand_Executed);
                this.CommandBindings.Add(cb);

                cb = new CommandBinding(EpistolizingCommand.ReceiverUpKeyCommand);
                cb.Executed += new ExecutedRoutedEventHandler(ReceiverUpKeyCommand_Executed);
                this.CommandBindings.Add(cb);

                cb = new CommandBinding(EpistolizingCommand.ReceiverDownKeyCommand);
                cb.Executed += new ExecutedRoutedEventHandler(ReceiverDownKeyCommand_Executed);
                this.CommandBindings.Add(cb);

                cb = new CommandBinding(EpistolizingCommand.DeleteSelectionTextCommand);
                cb.CanExecute += new CanExecuteRoutedEventHandler(DeleteSelectionTextCommand_CanExecute);
                cb.Executed += new ExecutedRoutedEventHandler(DeleteSelectionTextCommand_Executed);
                this.CommandBindings.Add(cb);
#endregion

                #region InputBindings
                KeyBinding kb = null;
                kb = new KeyBinding(EpistolizingCommand.SelectContactsUpCommand, Key.Up, ModifierKeys.None);
                x_contacts.InputBindings.Add(kb);

                kb = new KeyBinding(EpistolizingCommand.SelectContactsDownCommand, Key.Down, ModifierKeys.None);
                x_contacts.InputBindings.Add(kb);

                // Return in the receiver box raises AddReciverCommand. It is not bound here, so it
                // bubbles to an ancestor.
                kb = new KeyBinding(EpistolizingCommand.AddReciverCommand, Key.Return, ModifierKeys.None);
                kb.CommandParameter = x_contacts.SelectedItem;
               x_Receiver.InputBindings.Add(kb);

                kb = new KeyBinding(EpistolizingCommand.ReceiverUpKeyCommand, Key.Up, ModifierKeys.None);
                x_Receiver.InputBindings.Add(kb);

                kb = new KeyBinding(EpistolizingCommand.ReceiverDownKeyCommand, Key.Down, ModifierKeys.None);
                x_Receiver.InputBindings.Add(kb);

                kb = new KeyBinding(EpistolizingCommand.DeleteAttachCommand, Key.Delete, ModifierKeys.None);
                Preview_Attach.InputBindings.Add(kb);

                // Marking these shortcuts handled in DoNothingCommand_Executed swallows the body's
                // built-in editing keys, such as bold, italic, copy, paste, cut and undo, before
                // they reach the editor.
                kb = new KeyBinding(EpistolizingCommand.DoNothingCommand, Key.B, ModifierKeys.Control);
                x_Body.InputBindings.Add(kb);

                kb = new KeyBinding(EpistolizingCommand.DoNothingCommand, Key.C, ModifierKeys.Control);
                x_Body.InputBindings.Add(kb);

                kb = new KeyBinding(EpistolizingCommand.DoNothingCommand, Key.E, ModifierKeys.Control);
                x_Body.InputBindings.Add(kb);

                kb = new KeyBinding(EpistolizingCommand.DoNothingCommand, Key.I, ModifierKeys.Control);
                x_Body.InputBindings.Add(kb);

                kb = new KeyBinding(EpistolizingCommand.DoNothingCommand, Key.J, ModifierKeys.Control);
                x_Body.InputBindings.Add(kb);

                kb = new KeyBinding(EpistolizingCommand.DoNothingCommand, Key.L, ModifierKeys.Control);
                x_Body.InputBindings.Add(kb);

                kb = new KeyBinding(EpistolizingCommand.DoNothingCommand, Key.R, ModifierKeys.Control);
                x_Body.InputBindings.Add(kb);

                kb = new KeyBinding(EpistolizingCommand.DoNothingCommand, Key.U, ModifierKeys.Control);
                x_Body.InputBindings.Add(kb);

                kb = new KeyBinding(EpistolizingCommand.DoNothingCommand, Key.V, ModifierKeys.Control);
                x_Body.InputBindings.Add(kb);

                kb = new KeyBinding(EpistolizingCommand.DoNothingCommand, Key.X, ModifierKeys.Control);
                x_Body.InputBindings.Add(kb);

                kb = new KeyBinding(EpistolizingCommand.DoNothingCommand, Key.Z, ModifierKeys.Control);
                x_Body.InputBindings.Add(kb);
                #endregion

                // RelativePoint with a vertical offset equal to the receiver's height puts the
                // popup's top-left at the bottom-left of the receiver box. For a 300 x 24 box, the
                // offset is 24 and the popup width is 150. These sizes are read once, after the
                // first layout.
                this.x_contactsWindow.PlacementTarget = this.x_Receiver;
                this.x_contactsWindow.Placement = PlacementMode.RelativePoint;
                this.x_contactsWindow.VerticalOffset = this.x_Receiver.ActualHeight;
                this.x_contactsWindow.Width = this.x_Receiver.ActualWidth / 2;
                this.componentInitialized = true;
                // Undo is also off, matching the swallowed Ctrl+Z above.
                x_Body.IsUndoEnabled = false;
                x_Body.LayoutUpdated += new EventHandler(x_Body_LayoutUpdated);
                x_Body.RequestBringIntoView += new RequestBringIntoViewEventHandler(x_Body_RequestBringIntoView);
            }
            // Runs on every Loaded, not just the first, so the receiver box takes focus each time
            // the view is shown.
            x_Receiver.Focus();              
        }

        /// <summary>
        /// Keyboard focus on an attachment item selects it and stops the event there. Together with
        /// the Selected handler below, focus and selection stay on the same item.
        /// </summary>
        private void Preview_Attach_ItemContainer_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ListBoxItem lbi = sender as ListBoxItem;
            if (lbi != null)
            {
                lbi.IsSelected = true;
            }
            e.Handled = true;
        }

        private void Preview_Attach_ItemContainer_Selected(object sender, RoutedEventArgs e)
        {
            ListBoxItem lbi = sender as ListBoxItem;
            // Skipped while the receiver box has focus, so a selection change made while typing a
            // receiver does not pull focus away from the box.
            if (lbi != null && !x_Receiver.IsFocused)
            {                
                Keyboard.Focus(sender as ListBoxItem);
            }
        }

        /// <summary>
        /// Width bindings are requested when the body itself loads, because its Document must exist
        /// to be a binding target.
        /// </summary>
        private void x_Body_Loaded(object sender, RoutedEventArgs e)
        {
            EpistolizingCommand.RequestDataBindingCommand.Execute(new BindingParameter(
                FlowDocument.PageWidthProperty, "VisibleLetterWidth", BindingMode.TwoWay, x_Body.Document), sender as IInputElement);
            EpistolizingCommand.RequestDataBindingCommand.Execute(new BindingParameter(
                FrameworkElement.WidthProperty, "ActualLetterWidth", BindingMode.TwoWay, x_Body), sender as IInputElement);
        }

        private void x_Body_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Events that carry no change entries are skipped, so DeleteEmbedCommand runs only for
            // real content changes.
            if(e.Changes.Count == 0)
            {
                return;
            }
            EpistolizingCommand.DeleteEmbedCommand.Execute(x_Body, sender as IInputElement);
        }       

        private void x_Body_LayoutUpdated(object sender, EventArgs e)
        {
            // LayoutUpdated fires after every layout pass, so the current viewport width of the
            // scroll viewer is reported each time, even when it has not changed.
            EpistolizingCommand.LetterWidthChangedCommand.Execute(x_ScrollViewer.ViewportWidth, sender as IInputElement);
        }

        private void x_Body_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Handling the request stops the surrounding scroll viewer from scrolling
            // automatically to whatever part of the body asks to be brought into view.
            e.Handled = true;
        }

        private void x_next_Click(object sender, RoutedEventArgs e)
        {
            StateCommand.NextCommand.Execute(null, sender as IInputElement);
        }

        private void x_cancel_Click(object sender, RoutedEventArgs e)
        {
            StateCommand.CancelCommand.Execute(null, sender as IInputElement);
        }

        private void x_Receiver_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each keystroke sends the whole current receiver text, not just the change.
            EpistolizingCommand.RevealCandidateContactsCommand.Execute(this.x_Receiver.Text, sender as IInputElement);
        }

        private void x_Receiver_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Focus moving into a list item means the user is picking a contact, so the popup
            // stays open; any other focus change closes it.
            if (this.x_contactsWindow.IsOpen)
            {
                if (e.NewFocus is ListBoxItem)
                {
                    return;
                }
                this.x_contactsWindow.IsOpen = false;
            }
        }

        private void x_back_Click(object sender, RoutedEventArgs e)
        {
            StateCommand.BackCommand.Execute(null, sender as IInputElement);
        }

        private void x_contactsWindow_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Focus goes back to the receiver box before the add, so typing can continue there.
            // Handling the event stops it from routing further.
            this.x_Receiver.Focus();
            EpistolizingCommand.AddReciverCommand.Execute(this.x_contacts.SelectedItem, sender as IInputElement);
            e.Handled = true;
        }

        private void x_contacts_MouseMove(object sender, MouseEventArgs e)
        {
            // FindResource throws when the key is missing, so the null check only catches a
            // resource that is not a Style.
            Style itemContainerStyle = this.FindResource("ListBoxItemStyle-Email") as Style;
            if (itemContainerStyle == null)
            {
                return;
            }
            if (this.listBoxItemGetMousFocus == false)
            {
                // Clearing the style before setting it again makes the containers restyle;
                // assigning the same instance would not register as a change.
                this.x_contacts.ItemContainerStyle = null;
                this.x_contacts.ItemContainerStyle = itemContainerStyle;
                this.listBoxItemGetMousFocus = true;
            }
        }

        private void SelectContactsUpCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!this.x_contactsWindow.IsOpen)
            {
                return;
            }
            // Wraps around the list. With 3 items, index 0 moves to 2. With no selection (-1), -2
            // is below 0, so the last item is chosen.
            this.x_contacts.SelectedIndex = this.x_contacts.SelectedIndex - 1 < 0 ? this.x_contacts.Items.Count - 1 : this.x_contacts.SelectedIndex - 1;
            this.listBoxItemGetMousFocus = false;
            e.Handled = false;
        }

        private void SelectContactsDownCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!this.x_contactsWindow.IsOpen)
            {
                return;
            }
            // Wraps the other way. With 3 items, index 2 gives 3 > 2, so it goes to 0. With no
            // selection, -1 moves to 0.
            this.x_contacts.SelectedIndex = this.x_contacts.SelectedIndex + 1 > this.x_contacts.Items.Count - 1 ? 0 : this.x_contacts.SelectedIndex + 1;
            this.listBoxItemGetMousFocus = false;
            e.Handled = false;
        }

        private void DoNothingCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Same wrap as SelectContactsUpCommand_Executed but raised from the receiver box, so the
        /// list can be walked without leaving the text field. The mouse flag is reset the same way.
        /// </summary>
        private void ReceiverUpKeyCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.x_contactsWindow.IsOpen)
            {
                this.x_contacts.SelectedIndex = this.x_contacts.SelectedIndex - 1 < 0 ? this.x_contacts.Items.Count - 1 : this.x_contacts.SelectedIndex - 1;
                this.listBoxItemGetMousFocus = false;
            }
        }

        private void ReceiverDownKeyCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.x_contactsWindow.IsOpen)
            {
                this.x_contacts.SelectedIndex = this.x_contacts.SelectedIndex + 1 > this.x_contacts.Items.Count - 1 ? 0 : this.x_contacts.SelectedIndex + 1;
                this.listBoxItemGetMousFocus = false;
            }
        }


        private void DeleteSelectionTextCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enables the delete only while the body has a non-empty selection, so key or button
            // bindings to this command are disabled otherwise.
            e.CanExecute = !this.x_Body.Selection.IsEmpty;
        }

        private void DeleteSelectionTextCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.x_Body.Selection.Text = "";
        }

        private void SetCaretCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            string type = e.Parameter as string;
            if (type == "Receiver")
            {
                this.x_Receiver.CaretIndex = this.x_Receiver.Text.Length;
            }
        }

        private void ClearDataReferenceCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Detaches every element bound in the first Loaded pass from its source.
            BindingOperations.ClearAllBindings(this.x_back);
            BindingOperations.ClearAllBindings(this.x_Receiver);
            BindingOperations.ClearAllBindings(this.x_contacts);
            BindingOperations.ClearAllBindings(this.x_contactsWindow);
            BindingOperations.ClearAllBindings(this.x_Subject);
            BindingOperations.ClearAllBindings(this.Preview_Attach);
            BindingOperations.ClearAllBindings(this.Preview_Attach_Border);
            BindingOperations.ClearAllBindings(this.MAILSIZE_TEXTBOX);
            BindingOperations.ClearAllBindings(this.x_next);
            BindingOperations.ClearAllBindings(this.Warning_MailSize);

            // Removing with a new delegate works because delegates compare equal by target and
            // method.
            this.Loaded -= new RoutedEventHandler(EpistolizingView_Loaded);
            x_contactsWindow.MouseUp -= new MouseButtonEventHandler(x_contactsWindow_MouseUp);
            x_contacts.MouseMove -= new MouseEventHandler(x_contacts_MouseMove);
            x_Receiver.TextChanged -= new TextChangedEventHandler(x_Receiver_TextChanged);
            x_Receiver.LostKeyboardFocus -= new KeyboardFocusChangedEventHandler(x_Receiver_LostKeyboardFocus);
            x_back.Click -= new RoutedEventHandler(x_back_Click);
            x_cancel.Click -= new RoutedEventHandler(x_cancel_Click);
            x_next.Click -= new RoutedEventHandler(x_next_Click);
            x_Body.Loaded -= new RoutedEventHandler(x_Body_Loaded);
            x_Body.TextChanged -= new TextChangedEventHandler(x_Body_TextChanged);
            x_Body.LayoutUpdated -= new EventHandler(x_Body_LayoutUpdated);

            // Removes every command binding on the view, including the four added in the
            // constructor, so none of these commands is handled here afterwards.
            this.CommandBindings.Clear();
        }

        private void SetContactsListCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Only a CollectionView is accepted; anything else, or null, leaves the list
            // untouched.
            CollectionView cv = e.Parameter as CollectionView;
            if (cv == null)
            {
                return;
            }
            // The list is filled through Items directly, which requires that ItemsSource is not
            // set on it. Each entry is cast to string, so a non-string item throws
            // InvalidCastException.
            x_contacts.Items.Clear();
            foreach (string contact in cv)
            {
                x_contacts.Items.Add(contact);
            }
        }

        private void SetFlowdocumentCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A null or non-FlowDocument parameter leaves the current body document in place.
            FlowDocument document = e.Parameter as FlowDocument;
            if (document == null)
            {
                return;
            }
            x_Body.Document = document;
        }
    }
}
