// Stand-in for Xamarin.Forms pages, navigation and Application. Alerts and action sheets become DisplayRequest
// objects that a test or the console answers; Application.Overlays lists open popups and requests, top last.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    /// <summary>
    /// Runs the page lifecycle and navigation in memory. NavigationPage keeps a list as its stack,
    /// and its push, pop, SendAppearing and SendDisappearing pass Appearing and Disappearing to the
    /// top page only while the navigation page itself has appeared. HasAppeared stops a page from
    /// getting the same event twice in a row. Application sends the main page's events only after
    /// SendStart has run, and CurrentPage walks down nested NavigationPages to the top page. Alerts
    /// and action sheets return the task of a DisplayRequest, which stays in Application.Overlays
    /// until Answer removes it and completes the task, so no platform dialog is shown.
    /// </summary>
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        Task PushAsync(Page page);
        Task<Page> PopAsync();
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Make<Page, string>("Title");
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        /// <summary>True between Appearing and Disappearing.</summary>
        public bool HasAppeared { get; private set; }

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;

        public virtual void SendAppearing()
        {
            if (HasAppeared) return;
            HasAppeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
        }

        public virtual void SendDisappearing()
        {
            if (!HasAppeared) return;
            HasAppeared = false;
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The device's back key; true when the page (or its navigation) handled it.</summary>
        public virtual bool SendBackButtonPressed() => OnBackButtonPressed();

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
            => DisplayRequest.Open(new DisplayRequest(this, title, null, null, cancel, destruction, buttons));

        public Task DisplayAlert(string title, string message, string cancel)
            => DisplayRequest.Open(new DisplayRequest(this, title, message, null, cancel, null, null));

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
            => await DisplayRequest.Open(new DisplayRequest(this, title, message, accept, cancel, null, null)) == accept && accept != null;
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        View content;

        public View Content
        {
            get => content;
            set { Release(content); content = value; Adopt(value); OnPropertyChanged(); }
        }

        public override IEnumerable<Element> LogicalChildren => content == null ? Enumerable.Empty<Element>() : new Element[] { content };
    }

    public class NavigationPage : Page, INavigation
    {
        readonly List<Page> stack = new List<Page>();

        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);

        public NavigationPage() { }
        public NavigationPage(Page root) { PushAsync(root); }

        public Page CurrentPage => stack.LastOrDefault();
        public Page RootPage => stack.FirstOrDefault();
        public IReadOnlyList<Page> NavigationStack => stack.ToList();
        public override IEnumerable<Element> LogicalChildren => stack.ToList();

        public Task PushAsync(Page page)
        {
            bool shown = HasAppeared;
            if (shown) CurrentPage?.SendDisappearing();
            stack.Add(page);
            Adopt(page);
            OnPropertyChanged(nameof(CurrentPage));
            if (shown) page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync()
        {
            if (stack.Count < 2) return Task.FromResult<Page>(null);
            var page = CurrentPage;
            page.SendDisappearing();
            stack.Remove(page);
            Release(page);
            OnPropertyChanged(nameof(CurrentPage));
            if (HasAppeared) CurrentPage.SendAppearing();
            return Task.FromResult(page);
        }

        public override void SendAppearing() { base.SendAppearing(); CurrentPage?.SendAppearing(); }
        public override void SendDisappearing() { CurrentPage?.SendDisappearing(); base.SendDisappearing(); }

        public override bool SendBackButtonPressed()
        {
            if (CurrentPage?.SendBackButtonPressed() == true) return true;
            if (stack.Count < 2) return base.SendBackButtonPressed();
            PopAsync();
            return true;
        }

        /// <summary>The navigation of an element that is in no NavigationPage.</summary>
        internal static readonly INavigation None = new NoNavigation();

        sealed class NoNavigation : INavigation
        {
            public IReadOnlyList<Page> NavigationStack => new Page[0];
            public Task PushAsync(Page page) => throw new InvalidOperationException("PushAsync needs a NavigationPage.");
            public Task<Page> PopAsync() => throw new InvalidOperationException("PopAsync needs a NavigationPage.");
        }
    }

    public class Application : Element
    {
        static readonly List<object> overlays = new List<object>();
        ResourceDictionary resources;
        Page mainPage;
        bool started;

        public Application() { Current = this; }

        public static Application Current { get; set; }

        /// <summary>Open popups and display requests in the order they were opened; the last one is on top.</summary>
        public static IReadOnlyList<object> Overlays { get { lock (overlays) return overlays.ToList(); } }

        internal static void AddOverlay(object o) { lock (overlays) overlays.Add(o); }
        internal static void RemoveOverlay(object o) { lock (overlays) overlays.Remove(o); }

        internal ResourceDictionary ResourcesOrNull => resources;

        public ResourceDictionary Resources
        {
            get => resources ??= new ResourceDictionary();
            set { resources = value; OnPropertyChanged(); }
        }

        public Page MainPage
        {
            get => mainPage;
            set
            {
                if (started) mainPage?.SendDisappearing();
                Release(mainPage);
                mainPage = value;
                Adopt(value);
                OnPropertyChanged();
                if (started) value?.SendAppearing();
            }
        }

        /// <summary>The page on top of the main page's navigation.</summary>
        public Page CurrentPage
        {
            get
            {
                var p = mainPage;
                while (p is NavigationPage np && np.CurrentPage != null) p = np.CurrentPage;
                return p;
            }
        }

        public override IEnumerable<Element> LogicalChildren => mainPage == null ? Enumerable.Empty<Element>() : new Element[] { mainPage };

        protected virtual void OnStart() { }

        /// <summary>What the platform does once the app is loaded: OnStart, then the main page appears.</summary>
        public void SendStart()
        {
            OnStart();
            started = true;
            mainPage?.SendAppearing();
        }
    }

    /// <summary>An alert or action sheet waiting for its answer. Answer(choice) closes it; null means dismissed.</summary>
    public sealed class DisplayRequest
    {
        readonly TaskCompletionSource<string> answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);

        internal DisplayRequest(Page page, string title, string message, string accept, string cancel, string destruction, string[] buttons)
        {
            Page = page; Title = title; Message = message; Accept = accept; Cancel = cancel; Destruction = destruction;
            Buttons = buttons ?? new string[0];
        }

        public Page Page { get; }
        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public string Cancel { get; }
        public string Destruction { get; }
        public IReadOnlyList<string> Buttons { get; }

        /// <summary>Every answer that can be chosen, in display order.</summary>
        public IReadOnlyList<string> Choices => Buttons.Concat(new[] { Destruction, Accept, Cancel }).Where(x => x != null).ToList();

        public bool IsAnswered => answer.Task.IsCompleted;

        /// <summary>Raised for each new request; a handler (a test, a console) may answer it at once.</summary>
        public static event Action<DisplayRequest> Opened;

        public void Answer(string choice)
        {
            Application.RemoveOverlay(this);
            answer.TrySetResult(choice);
        }

        internal static Task<string> Open(DisplayRequest r)
        {
            Application.AddOverlay(r);
            Opened?.Invoke(r);
            return r.answer.Task;
        }

        public override string ToString() => (Title ?? "") + (Message == null ? "" : ": " + Message) + " [" + string.Join(" | ", Choices) + "]";
    }
}
