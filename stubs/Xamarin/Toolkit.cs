// Stand-in for Xamarin.CommunityToolkit: popups (ShowPopupAsync completes when Dismiss is called; open popups are
// listed in Xamarin.Forms.Application.Overlays), toasts, InvertedBoolConverter, ShadowEffect, ImageResourceExtension, XCT.Init
// and the namespaces the project only imports.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public class PopupOpenedEventArgs : EventArgs { }

    public class PopupDismissedEventArgs : EventArgs
    {
        public PopupDismissedEventArgs(object result) { Result = result; }
        public object Result { get; }
    }

    /// <summary>A popup is an Element (not a VisualElement): its content is a child, its binding context flows to it.</summary>
    [ContentProperty("Content")]
    public abstract class BasePopup : Element
    {
        View content;

        public View Content
        {
            get => content;
            set { Release(content); content = value; Adopt(value); OnPropertyChanged(); }
        }

        public Size Size { get; set; }
        public bool IsLightDismissEnabled { get; set; } = true;
        public bool IsOpen { get; private set; }

        public event EventHandler<PopupOpenedEventArgs> Opened;
        public event EventHandler<PopupDismissedEventArgs> Dismissed;

        public override IEnumerable<Element> LogicalChildren => content == null ? Enumerable.Empty<Element>() : new Element[] { content };

        internal void SendOpened()
        {
            IsOpen = true;
            Application.AddOverlay(this);
            Opened?.Invoke(this, new PopupOpenedEventArgs());
        }

        protected void SendDismissed(object result)
        {
            IsOpen = false;
            Application.RemoveOverlay(this);
            Dismissed?.Invoke(this, new PopupDismissedEventArgs(result));
        }

        /// <summary>A tap outside the popup or the back key: dismisses it when IsLightDismissEnabled.</summary>
        public void LightDismiss()
        {
            if (IsLightDismissEnabled) OnLightDismissed();
        }

        protected abstract void OnLightDismissed();
    }

    public class Popup<T> : BasePopup
    {
        TaskCompletionSource<T> result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

        internal Task<T> Show()
        {
            if (result.Task.IsCompleted) result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            SendOpened();
            return result.Task;
        }

        public void Dismiss(T result)
        {
            if (!IsOpen) return;
            SendDismissed(result);
            this.result.TrySetResult(result);
        }

        protected virtual T GetLightDismissResult() => default;
        protected override void OnLightDismissed() => Dismiss(GetLightDismissResult());
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    public static class NavigationExtensions
    {
        public static Task<T> ShowPopupAsync<T>(this INavigation navigation, Popup<T> popup) => popup.Show();
    }

    /// <summary>Toasts: each message is kept (Toasts, newest last) and announced (ToastShown); nothing waits.</summary>
    public static class ToastExtensions
    {
        static readonly List<string> toasts = new List<string>();

        public static event Action<string> ToastShown;
        public static IReadOnlyList<string> Toasts { get { lock (toasts) return toasts.ToList(); } }

        /// <summary>
        /// durationMilliseconds is ignored and the returned task is already complete, whereas the
        /// toolkit's DisplayToastAsync completes only after the toast has been shown and dismissed.
        /// </summary>
        public static Task DisplayToastAsync(this VisualElement element, string message, int durationMilliseconds = 3000)
        {
            lock (toasts) toasts.Add(message);
            ToastShown?.Invoke(message);
            return Task.CompletedTask;
        }
    }

    /// <summary>{tools:ImageResource Id}: an image embedded in the assembly of the XAML's root object.</summary>
    [ContentProperty(nameof(Id))]
    public class ImageResourceExtension : IMarkupExtension<ImageSource>
    {
        public string Id { get; set; }

        public ImageSource ProvideValue(IServiceProvider serviceProvider)
        {
            var root = (serviceProvider?.GetService(typeof(IRootObjectProvider)) as IRootObjectProvider)?.RootObject ?? Application.Current;
            return Id == null ? null : ImageSource.FromResource(Id, root?.GetType().Assembly);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}

namespace Xamarin.CommunityToolkit.Converters
{
    public class InvertedBoolConverter : IValueConverter
    {
        /// <summary>
        /// A value that is not a bool gives true here, whereas the toolkit's InvertedBoolConverter
        /// throws an ArgumentException for it.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }
}

namespace Xamarin.CommunityToolkit.Effects
{
    /// <summary>
    /// This stub has no attached properties, whereas the toolkit's ShadowEffect defines Color,
    /// Radius, Opacity, OffsetX and OffsetY attached properties.
    /// </summary>
    public class ShadowEffect : Effect { }
}

namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static void Init() { }
    }
}

// Namespaces the project imports without using anything from them.
namespace Xamarin.CommunityToolkit.Behaviors { internal static class ImportedOnly { } }
namespace Xamarin.CommunityToolkit.Behaviors.Internals { internal static class ImportedOnly { } }
namespace Xamarin.CommunityToolkit.ObjectModel { internal static class ImportedOnly { } }
