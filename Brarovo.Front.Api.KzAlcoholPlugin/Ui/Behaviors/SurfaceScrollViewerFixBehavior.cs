/*
 * A WPF behavior that, once its ScrollViewer is loaded, places a collapsed ScrollBar into
 * whichever of the viewer's private verticalScrollBar and horizontalScrollBar fields are null. The
 * fields are reached by reflection in the static constructor, which wraps them in delegates shared
 * by all instances. Instances are created only through the static property-changed callback. It
 * attaches one to a control when the boolean value turns true and removes it when the value turns
 * false.
 */
namespace Brarovo.Front.Api.KzAlcoholPlugin.Ui.Behaviors
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Interactivity;

    public sealed class SurfaceScrollViewerFixBehavior : Behavior<ScrollViewer>
    {
        private static readonly Action<ScrollViewer> SetDummyVerticalScrollBarAction;
        private static readonly Action<ScrollViewer> SetDummyHorizontalScrollBarAction;
        private static readonly Func<ScrollViewer, bool> HasVerticalScrollBarFunc;
        private static readonly Func<ScrollViewer, bool> HasHorizontalScrollBarFunc;

        static SurfaceScrollViewerFixBehavior()
        {
            // If either field is missing, the static constructor throws, and every later use of
            // the type fails with a TypeInitializationException.
            var verticalScrollBarFieldInfo = typeof(ScrollViewer).GetField("verticalScrollBar", BindingFlags.Instance | BindingFlags.NonPublic);
            if (verticalScrollBarFieldInfo == null)
            {
                throw new ArgumentNullException(nameof(verticalScrollBarFieldInfo));
            }

            var horizontalScrollBarFieldInfo = typeof(ScrollViewer).GetField("horizontalScrollBar", BindingFlags.Instance | BindingFlags.NonPublic);
            if (horizontalScrollBarFieldInfo == null)
            {
                throw new ArgumentNullException(nameof(horizontalScrollBarFieldInfo));
            }

            // A new collapsed ScrollBar is made on each call, so every viewer gets its own
            // instance.
            SetDummyVerticalScrollBarAction = x => verticalScrollBarFieldInfo.SetValue(x, new ScrollBar { Visibility = Visibility.Collapsed });
            SetDummyHorizontalScrollBarAction = x => horizontalScrollBarFieldInfo.SetValue(x, new ScrollBar { Visibility = Visibility.Collapsed });
            HasVerticalScrollBarFunc = x => verticalScrollBarFieldInfo.GetValue(x) != null;
            HasHorizontalScrollBarFunc = x => horizontalScrollBarFieldInfo.GetValue(x) != null; 
        }

        public static void OnFixScrollBarBugChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                Interaction.GetBehaviors(d).Add(new SurfaceScrollViewerFixBehavior());
            }
            else
            {
                // Single requires exactly one attached instance of this behavior and throws
                // otherwise.
                Interaction.GetBehaviors(d).Remove(Interaction.GetBehaviors(d).OfType<SurfaceScrollViewerFixBehavior>().Single());
            }
        }

		/// <summary>
		/// Запрещает создание контрола через конструктор клиентом SurfaceScrollViewerFix.FixScrollBarBug
		/// </summary>
		private SurfaceScrollViewerFixBehavior()
        {
        }

        // https://social.msdn.microsoft.com/Forums/ie/en-US/d3992e29-936f-4c74-9289-ff4b93f16ac9/overriding-onloaded
        protected override void OnAttached()
        {
            base.OnAttached();
            // A viewer that is already loaded has its fields filled at once; otherwise this waits
            // for its Loaded event.
            if (AssociatedObject.IsLoaded)
            {
                this.InitializeScrollViewer();
            }
            else
            {
                AssociatedObject.Loaded += this.AssociatedObject_Loaded;
            }
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes the setup run only once per attach.
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
            this.InitializeScrollViewer();
        }

        private void InitializeScrollViewer()
        {
            // Only null fields are replaced, and existing scroll bars are kept.
            if (!HasVerticalScrollBarFunc(AssociatedObject))
            {
                SetDummyVerticalScrollBarAction(AssociatedObject);
            }

            if (!HasHorizontalScrollBarFunc(AssociatedObject))
            {
                SetDummyHorizontalScrollBarAction(AssociatedObject);
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            // Removes the handler in case Loaded never fired; removing a handler that is not
            // subscribed has no effect.
            AssociatedObject.Loaded -= this.AssociatedObject_Loaded;
        }
    }
}
