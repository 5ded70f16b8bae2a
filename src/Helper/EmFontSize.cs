using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

namespace ZentralAudiometer.Helper
{
    [MarkupExtensionReturnType(typeof(double))]
    public class EmFontSize : MarkupExtension
    {
        public EmFontSize() {
        }

        public EmFontSize(double size) {
            Size = size;
        }

        [ConstructorArgument("size")]
        public double Size { get; set; }

        /// <summary>
        /// Yields the nearest Window's font size times Size. With FontSize 14 and Size 1.5 this
        /// gives 21; with no Window ancestor it falls back to 12, so Size 2 gives 24.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider) {
            if (serviceProvider == null) {
                return null;
            }

            var targetProvider = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;

            // This seems like a hack, but it mirrors the Microsoft hack for StaticResources
            //   - if we're providing a value for a SharedDp, we don't measure now, just return ourselves and try again at load time. 
            if (targetProvider.TargetObject.GetType().FullName == "System.Windows.SharedDp") {
                // Returning the extension itself defers the value, so WPF calls ProvideValue again
                // when the style or template is applied.
                return this;
            }

            var targetObject = targetProvider.TargetObject as DependencyObject;
            var window = TryFindParent<Window>(targetObject);
            if (window != null)
                return window.FontSize * Size;
            else
                return 12.0 * Size;
        }

        /// <summary>
        /// Climbs one level per recursive call until a T is found or a node has no parent; a null
        /// child yields null.
        /// </summary>
        public static T TryFindParent<T>(DependencyObject child)
          where T : DependencyObject
        {
            DependencyObject parentObject = GetParentObject(child);

            if (parentObject == null) return null;

            T parent = parentObject as T;
            if (parent != null)
                return parent;
            else
                return TryFindParent<T>(parentObject);
        }

        public static DependencyObject GetParentObject(DependencyObject child)
        {
            if (child == null) return null;

            // handle content elements separately
            ContentElement contentElement = child as ContentElement;
            // Content elements are not visuals, so their parent comes from ContentOperations or
            // the logical tree instead of VisualTreeHelper.
            if (contentElement != null)
            {
                DependencyObject parent = ContentOperations.GetParent(contentElement);
                if (parent != null) return parent;

                FrameworkContentElement fce = contentElement as FrameworkContentElement;
                return fce != null ? fce.Parent : null;
            }

            // also try searching for parent in framework elements (such as DockPanel, etc)
            FrameworkElement frameworkElement = child as FrameworkElement;
            if (frameworkElement != null)
            {
                // The logical parent is preferred; when it is null, as inside templates, the
                // visual parent is used.
                DependencyObject parent = frameworkElement.Parent;
                if (parent != null) return parent;
            }

            // if it's not a ContentElement/FrameworkElement, rely on VisualTreeHelper
            return VisualTreeHelper.GetParent(child);
        }
    }
}
