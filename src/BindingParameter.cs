/*
 * Immutable record of one binding request: the dependency property to bind, the name of the source
 * property, the binding mode, and the element that receives the binding. Two targets are needed
 * because content elements (such as those in a FlowDocument) derive from FrameworkContentElement
 * rather than FrameworkElement.
 */
using System.Windows;
using System.Windows.Data;

namespace Cyrofen.GoldenGate.Share.Email
{
    public class BindingParameter
    {
        private DependencyProperty bindingProperty;
        private string propertyName;
        private BindingMode bindingMode;
        private FrameworkElement targetElement;
        private FrameworkContentElement targetContentElement;

        public DependencyProperty BindingProperty { get { return bindingProperty; } }
        public string PropertyName { get { return propertyName; } }
        public BindingMode BindingMode { get { return bindingMode; } }
        public FrameworkElement TargetElement { get { return targetElement; } }
        public FrameworkContentElement TargetContentElement { get { return targetContentElement; } }

        /// <summary>
        /// Overload for ordinary elements: it sets TargetElement and leaves TargetContentElement
        /// null, so at most one of the two targets is ever non-null (none if null is passed).
        /// </summary>
        public BindingParameter(DependencyProperty bindingProperty, string propertyName, BindingMode bindingMode, FrameworkElement targetElement)
        {
            this.bindingProperty = bindingProperty;
            this.propertyName = propertyName;
            this.bindingMode = bindingMode;
            this.targetElement = targetElement;
            this.targetContentElement = null;
        }

        /// <summary>
        /// Overload for content elements. It is the mirror of the constructor above, so here
        /// TargetElement stays null.
        /// </summary>
        public BindingParameter(DependencyProperty bindingProperty, string propertyName, BindingMode bindingMode, FrameworkContentElement targetContentElement)
        {
            this.bindingProperty = bindingProperty;
            this.propertyName = propertyName;
            this.bindingMode = bindingMode;
            this.targetElement = null;
            this.targetContentElement = targetContentElement;
        }
    }
}
