/*
 * Builds modal dialogs for Xamarin.Forms pages and runs password prompts on top of them. The
 * private popup class lays out a caption row with an icon, a scrolling body and a bar of up to
 * three buttons, and it closes with a DialogResult. The generic Show sends item lists to the
 * page's action sheet and everything else to that popup; the public Show and Select overloads only
 * pick fields from the tuple it returns. ParamFormHelper is a fluent form builder whose controls
 * are turned into grid rows, shown through Show and read back into a result array. CheckPassword
 * and ChangePassword build such forms and compare the encrypted input with stored values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TorteFen
{
    public static class MessageBoxEx
    {
        /// <summary>
        /// Compared directly with the output of Encrypt in CheckPassword and ChangePassword, so it
        /// is matched in the same form that Encrypt produces.
        /// </summary>
        private const string DEFAULT_PSWD = @"J/Ni1rKB+eM2r7J5gm/PYA==";

        /// <summary>
        /// Read each time a popup or form row is built, so changing it affects only dialogs created
        /// afterwards. The initial value comes from Device.GetNamedSize when the type is first
        /// used.
        /// </summary>
        public static double DialogHeaderTextFontSize { get; set; } = Device.GetNamedSize(NamedSize.Large, typeof(Label));
        public static double DialogTextFontSize { get; set; } = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
        /// <summary>
        /// Chooses between a CheckBox and a Switch view. CreateControl and SaveEditValues both
        /// branch on it through CustomAttributes[2].
        /// </summary>
        public enum CheckBoxControlStyles { CheckBox, Switch }
        /// <summary>
        /// Index makes a combo box produce Picker.SelectedIndex as its value, and Item makes it
        /// produce Picker.SelectedItem. The same choice decides how the initial Value is applied
        /// and how the required check reads the value.
        /// </summary>
        public enum ComboboxValueType { Index, Item }

        /// <summary>
        /// Popup whose result type is DialogResult. The constructor builds the whole view tree, and
        /// the result is set only through Dismiss in the shared button command.
        /// </summary>
        private class alnenexUniPopup : Popup<DialogResult>
        {
            /// <summary>
            /// Fills in a default resource caption for each of the seven results used by the
            /// buttons, keeping any caption the caller already supplied. A non-null dictionary is
            /// changed in place and returned. Because every key then exists, later indexer lookups
            /// such as ACustomButtons[GetNeutralButton()] and the Cancel lookup in Show cannot
            /// throw KeyNotFoundException.
            /// </summary>
            public static Dictionary<DialogResult, string> GetButtonCaptions(Dictionary<DialogResult, string> AUserCaptions)
            {
                if (AUserCaptions == null)
                    AUserCaptions = new Dictionary<DialogResult, string>();

                if (!AUserCaptions.ContainsKey(DialogResult.OK))
                    AUserCaptions.Add(DialogResult.OK, Resources.Strings.btn_ok);

                if (!AUserCaptions.ContainsKey(DialogResult.Cancel))
                    AUserCaptions.Add(DialogResult.Cancel, Resources.Strings.btn_cancel);

                if (!AUserCaptions.ContainsKey(DialogResult.Retry))
                    AUserCaptions.Add(DialogResult.Retry, Resources.Strings.btn_retry);

                if (!AUserCaptions.ContainsKey(DialogResult.Abort))
                    AUserCaptions.Add(DialogResult.Abort, Resources.Strings.btn_abort);

                if (!AUserCaptions.ContainsKey(DialogResult.Ignore))
                    AUserCaptions.Add(DialogResult.Ignore, Resources.Strings.btn_ignore);

                if (!AUserCaptions.ContainsKey(DialogResult.Yes))
                    AUserCaptions.Add(DialogResult.Yes, Resources.Strings.btn_yes);

                if (!AUserCaptions.ContainsKey(DialogResult.No))
                    AUserCaptions.Add(DialogResult.No, Resources.Strings.btn_no);

                return AUserCaptions;
            }

            /// <summary>
            /// Root vertical stack holding the caption grid, the scrolling body and the button
            /// grid, in that order. It becomes the popup Content.
            /// </summary>
            private StackLayout panDlgBack;

            /// <summary>
            /// Each Color left at default is replaced in a chain, so one supplied color spreads to
            /// the dependent parts. Text color feeds the caption text, which feeds the icon. Back
            /// color feeds the caption background, which feeds the button bar. For example, passing
            /// only ABackColor = Gray gives a gray body, caption and button bar with black text and
            /// icon.
            /// </summary>
            public alnenexUniPopup(string AMessage, MessageBoxIcon AIcon, object AUserIcon, string ACaptionText,
            MessageBoxButtons AButtons, Dictionary<DialogResult, string> ACustomButtons, Func<BasePopup, bool> AAllowConfirmDialog,
                    Func<BasePopup, Task<bool>> AAllowConfirmDialogAsync, View ACustomView, EventHandler<EventArgs> AOnCreate, bool ACancelable,
                    bool AShowCaption = true, string ACaptionIconFontFamily = "FontAwesome5Solid",
                    object ReservedList = null, object ReservedListSelection = null, object ReservedListStyle = null,
                    object ReservedListFilter = null, object ReservedListFilterAction = null,
                    Color ABackColor = default, Color ATextColor = default, Color AButtonTextColor = default,
                    Color ACaptionBackColor = default, Color ACaptionTextColor = default, Color ACaptionIconColor = default,
                    Color AButtonsBackColor = default, Size? ADialogSize = default)
            {
                if (ABackColor == default)
                    ABackColor = Color.White;
                if (ATextColor == default)
                    ATextColor = Color.Black;
                // The application resource "dlg_button_text" wins over the Blue fallback, and it
                // is cast to Color, so it must hold a Color value when present.
                if (AButtonTextColor == default)
                    if (Application.Current.Resources.ContainsKey("dlg_button_text") &&
                        Application.Current.Resources["dlg_button_text"] != null)
                        AButtonTextColor = (Color)Application.Current.Resources["dlg_button_text"];
                    else
                        AButtonTextColor = Color.Blue;
                if (ACaptionTextColor == default)
                    ACaptionTextColor = ATextColor;
                if (ACaptionIconColor == default)
                    ACaptionIconColor = ACaptionTextColor;
                if (ACaptionBackColor == default)
                    ACaptionBackColor = ABackColor;
                if (AButtonsBackColor == default)
                    AButtonsBackColor = ACaptionBackColor;

                // Done before any button is created, because each button caption is read by
                // indexer from this dictionary.
                ACustomButtons = GetButtonCaptions(ACustomButtons);

                panDlgBack = new StackLayout { Spacing = 0, Margin = new Thickness(0), VerticalOptions = LayoutOptions.Center,
                                               HorizontalOptions = LayoutOptions.Fill, BackgroundColor = ABackColor };
                ScrollView oDlgScroll = new ScrollView { Margin = new Thickness(0), Padding = new Thickness(0),
                            VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Fill, BackgroundColor = ABackColor };
                // Caption row: the Auto column holds the icon and the Star column holds the
                // caption text. AShowCaption hides the whole row.
                Grid dlgCap = new Grid { BackgroundColor = ACaptionBackColor, IsVisible = AShowCaption, Margin = new Thickness(0),
                                         Padding = new Thickness(10), VerticalOptions = LayoutOptions.Start,
                                         HorizontalOptions = LayoutOptions.Fill, ColumnSpacing = 2,
                                         ColumnDefinitions = new ColumnDefinitionCollection
                                         {
                                             new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                                             new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                                         }
                                       };
                // Button bar columns: neutral button in column 0, a Star spacer in column 1, the
                // negative button in column 2 and the positive button in column 3. The spacer
                // pushes the last two buttons to the right edge.
                Grid dlgButtons = new Grid { BackgroundColor = AButtonsBackColor, Margin = new Thickness(0),
                                             Padding = new Thickness(8), VerticalOptions = LayoutOptions.End,
                                             HorizontalOptions = LayoutOptions.Fill,
                                             ColumnSpacing = Device.RuntimePlatform == Device.iOS ? 20 : 5,
                                             ColumnDefinitions = new ColumnDefinitionCollection
                                             {
                                                 new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                                                 new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                                 new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                                                 new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }
                                             }
                                           };

                // Shared by all three buttons, with the DialogResult passed as CommandParameter.
                // Only Yes and OK are gated. The sync callback runs first, and the async one is
                // awaited only if the sync one did not refuse, because of the short-circuit ||. A
                // refusal returns without Dismiss, so the popup stays open with its current input.
                Command<DialogResult> oValidateCmd = new Command<DialogResult>(async (AResult) =>
                {
                    if (AResult.IsInSetOfValues(DialogResult.Yes, DialogResult.OK) && AButtons != MessageBoxButtons.None)
                    {
                        if ((AAllowConfirmDialog?.Invoke(this) ?? true) == false || 
                            (AAllowConfirmDialogAsync != null && await AAllowConfirmDialogAsync.Invoke(this) == false))
                            return;
                    }

                    // Closes the popup and completes the ShowPopupAsync task in Show with this
                    // result.
                    Dismiss(AResult);
                });
                // buttons creation
                void initDlgButton(Button AButton)
                {
                    // iOS gets the Large named size and other platforms get Medium, evaluated per
                    // button.
                    AButton.FontSize = Device.GetNamedSize(Device.RuntimePlatform == Device.iOS ? NamedSize.Large : NamedSize.Medium, typeof(Button));
                    AButton.VerticalOptions = LayoutOptions.End;
                    AButton.HorizontalOptions = LayoutOptions.Start;
                    AButton.Margin = new Thickness(2);
                    AButton.Padding = new Thickness(2);
                    AButton.BorderWidth = 0;
                    AButton.BackgroundColor = Color.Transparent;
                    AButton.TextColor = AButtonTextColor;
                    AButton.Command = oValidateCmd;
                }
                // Maps the button set to the result of the rightmost button: YesNo and YesNoCancel
                // give Yes, OK and OKCancel give OK, and every other set, None included, gives
                // Retry.
                DialogResult GetPositiveButton() =>
                    AButtons.IsInSetOfValues(MessageBoxButtons.YesNo, MessageBoxButtons.YesNoCancel) ? DialogResult.Yes :
                    AButtons.IsInSetOfValues(MessageBoxButtons.OKCancel, MessageBoxButtons.OK) ? DialogResult.OK : DialogResult.Retry;
                // YesNo and YesNoCancel give No, OKCancel and RetryCancel give Cancel, and the
                // rest give Abort. For example, AbortRetryIgnore shows Retry on the right and
                // Abort beside it.
                DialogResult GetNegativeButton() =>
                    AButtons.IsInSetOfValues(MessageBoxButtons.YesNo, MessageBoxButtons.YesNoCancel) ? DialogResult.No :
                    AButtons.IsInSetOfValues(MessageBoxButtons.OKCancel, MessageBoxButtons.RetryCancel) ? DialogResult.Cancel : DialogResult.Abort;
                // Cancel only for YesNoCancel and Ignore otherwise. This button is visible only
                // for YesNoCancel and AbortRetryIgnore.
                DialogResult GetNeutralButton() => AButtons == MessageBoxButtons.YesNoCancel ? DialogResult.Cancel : DialogResult.Ignore;

                // All captions are upper-cased. The positive button has no IsVisible setting, so
                // it shows for every button set.
                Button oNeutralButton = new Button { IsVisible = AButtons.IsInSetOfValues(MessageBoxButtons.YesNoCancel, MessageBoxButtons.AbortRetryIgnore),
                                                     Text = ACustomButtons[GetNeutralButton()].ToUpper(),
                                                     CommandParameter = GetNeutralButton() };
                Button oNegativeButton = new Button { IsVisible = AButtons != MessageBoxButtons.None, Text = ACustomButtons[GetNegativeButton()].ToUpper(),
                                                      CommandParameter = GetNegativeButton() };
                Button oPositiveButton = new Button { Text = ACustomButtons[GetPositiveButton()].ToUpper(),
                                                      CommandParameter = GetPositiveButton() };
                foreach (Button oBtn in new Button[] { oNeutralButton, oPositiveButton, oNegativeButton })
                {
                    initDlgButton(oBtn);
                    // On Android any ShadowEffect attached to a button is removed. The loop runs
                    // from the last index down, so RemoveAt never shifts an entry that has not
                    // been checked yet.
                    if (Device.RuntimePlatform== Device.Android)
                        for (int i=oBtn.Effects.Count; i>0; i--)
                            if (oBtn.Effects[i-1] is Xamarin.CommunityToolkit.Effects.ShadowEffect)
                                oBtn.Effects.RemoveAt(i-1);
                }

                // caption
                string GetIconGlyph()
                {
                    // Returns a glyph name for the font family given by ACaptionIconFontFamily. A
                    // Custom icon passed as a string is used as the glyph name, and anything else
                    // gives null.
                    switch (AIcon)
                    {
                        case MessageBoxIcon.Error: return "times-circle";
                        case MessageBoxIcon.Question: return "question-circle";
                        case MessageBoxIcon.Warning: return "exclamation-triangle";
                        case MessageBoxIcon.Information: return "info-circle";
                        case MessageBoxIcon.Custom: if (AUserIcon is string) return (string)AUserIcon; break;
                    }

                    return null;
                }

                Image oIcon = null;
                // A caller-supplied Image is placed as it is, without the margin, alignment or
                // visibility settings given to the generated icon.
                if (AIcon == MessageBoxIcon.Custom && AUserIcon is Image)
                    oIcon = (Image)AUserIcon;
                else
                {
                    // Hidden when AIcon is None, but still added to the caption grid so the
                    // caption column layout stays the same.
                    oIcon = new Image
                    {
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.Start,
                        Margin = new Thickness(5),
                        IsVisible = AIcon != MessageBoxIcon.None,
                        Source = new FontImageSource
                        {
                            Glyph = GetIconGlyph(),
                            Color = ACaptionIconColor,
                            FontFamily = ACaptionIconFontFamily,
                            Size = Device.GetNamedSize(NamedSize.Large, typeof(Label))
                        }
                    };
                }
                Label oCaption = new Label
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    TextColor = ACaptionTextColor,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = DialogHeaderTextFontSize,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    Text = ACaptionText
                };
                Label oText = new Label
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(10),
                    Padding = new Thickness(0),
                    TextColor = ATextColor,
                    BackgroundColor = Color.Transparent,
                    FontSize = DialogTextFontSize,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    Text = AMessage
                };

                // Children.Add without coordinates places the icon at column 0, row 0, and the
                // caption goes to column 1.
                dlgCap.Children.Add(oIcon);
                dlgCap.Children.Add(oCaption, 1, 0);
                panDlgBack.Children.Add(dlgCap);

                // A custom view replaces the message label entirely, so AMessage is not shown when
                // ACustomView is given.
                if (ACustomView == null)
                    oDlgScroll.Content = oText;
                else
                    oDlgScroll.Content = ACustomView;
                panDlgBack.Children.Add(oDlgScroll);

                dlgButtons.Children.Add(oNeutralButton);
                dlgButtons.Children.Add(oNegativeButton, 2, 0);
                dlgButtons.Children.Add(oPositiveButton, 3, 0);
                panDlgBack.Children.Add(dlgButtons);

                this.Content = panDlgBack;

                // These vertical options are set after the tree is built and override the values
                // given in the initializers above. They pin the caption to the top and the buttons
                // to the bottom, with the body centered between them.
                panDlgBack.VerticalOptions = LayoutOptions.FillAndExpand;
                dlgCap.VerticalOptions = LayoutOptions.StartAndExpand;
                oDlgScroll.VerticalOptions = LayoutOptions.Center;
                dlgButtons.VerticalOptions = LayoutOptions.EndAndExpand;

                // Without ADialogSize the width is 85% of the screen width in device-independent
                // units. For example, 1080 px at density 2.75 gives 392.7, and 0.85 of that is
                // about 334. The height is 250 for a plain message, or 60% of the scaled screen
                // height when a custom view is shown.
                Size = ADialogSize ?? new Size(0.85 * (DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density),
                                               ACustomView == null ? 250 : 0.6 * (DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density));
                // Tapping outside the popup dismisses it only when the dialog was requested as
                // cancelable.
                IsLightDismissEnabled = ACancelable;

                // Runs last, after Content and Size are set, so a handler can reach the finished
                // view tree through the sender, which is the popup.
                AOnCreate?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Shared core behind every public dialog. It returns the DialogResult, an index and an
        /// item. The index and item are filled only on the action-sheet path; the popup path always
        /// returns -1 and default(T).
        /// </summary>
        private static async Task<Tuple<DialogResult, int, T>> Show<T>(Page AOwner, string AMessage, string ATitle, MessageBoxButtons AButtons, 
                                                                       MessageBoxIcon AIcon, bool ACancelable, View AView, 
                                                                       EventHandler<EventArgs> AOnCreate, IEnumerable<T> AItems, int ASelectedItem, 
                                                                       object AReserved2, Func<BasePopup, bool> AAllowConfirmDialog, 
                                                                       Func<BasePopup, Task<bool>> AAllowConfirmDialogAsync,
                                                                       Dictionary<DialogResult, string> ACustomButtons, Size? ADialogSize = null)
        {
            // A non-null item list switches to the platform action sheet instead of the popup, so
            // the message, icon, view and confirm callbacks apply only when AItems is null.
            if (AItems != null)
            {
                // Captions are completed first so the Cancel lookup below always finds a key.
                ACustomButtons = alnenexUniPopup.GetButtonCaptions(ACustomButtons);
                // Items are shown by their ToString text. A cancel button is offered only when
                // ACancelable is true, and the destruction button is always null.
                string sSelected = await AOwner.DisplayActionSheet(ATitle, ACancelable ? ACustomButtons[DialogResult.Cancel] : null, null, AItems.Select(x => x.ToString()).ToArray());
                // The chosen text is mapped back to the first item with that text, and IndexOf
                // gives that item's position. For items "a", "b", "a", choosing "a" returns OK,
                // index 0 and the first "a". A null or unmatched choice falls through to Cancel.
                if (sSelected != null && AItems.Any(x => x.ToString() == sSelected))
                {
                    T oItem = AItems.First(x => x.ToString() == sSelected);
                    return Tuple.Create(DialogResult.OK, AItems.IndexOf(oItem), oItem);
                }
                // Cancel with index -1 and default(T) stands for "nothing chosen".
                return Tuple.Create(DialogResult.Cancel, -1, default(T));
            }
            else
                return Tuple.Create(await AOwner.Navigation.ShowPopupAsync(new alnenexUniPopup(AMessage, AIcon, null, ATitle, AButtons, ACustomButtons, 
                                                                                            AAllowConfirmDialog, AAllowConfirmDialogAsync, 
                                                                                            AView, AOnCreate, ACancelable, true, "FontAwesome5Solid",
                                                                                            null, null, null, null, null,
                                                                                            default, default, default, default, default, default, default, ADialogSize)), -1, default(T));
        }

        /// <summary>
        /// Message-only dialog. int is used only to close the generic type, since no items are
        /// passed, and only the DialogResult is returned.
        /// </summary>
        public static async Task<DialogResult> Show(Page AOwner, string AMessage, string ATitle, MessageBoxButtons AButtons, 
                                                    MessageBoxIcon AIcon = MessageBoxIcon.None, bool ACancelable = false, Dictionary<DialogResult, string> ACustomButtons = null) =>
            (await Show<int>(AOwner, AMessage, ATitle, AButtons, AIcon, ACancelable, null, null, null, -1, null, null, null, ACustomButtons)).Item1;
        /// <summary>
        /// Shows a caller view as the body. The sync confirm callback can keep the popup open when
        /// Yes or OK is pressed.
        /// </summary>
        public static async Task<DialogResult> Show(Page AOwner, View AView, string ATitle, MessageBoxButtons AButtons, MessageBoxIcon AIcon = MessageBoxIcon.None,
                                                    bool ACancelable = false, EventHandler<EventArgs> AOnCreate = null,
                                                    Func<BasePopup, bool> AAllowConfirmDialog = null, Dictionary<DialogResult, string> ACustomButtons = null) =>
            (await Show<int>(AOwner, null, ATitle, AButtons, AIcon, ACancelable, AView, AOnCreate, null, -1, null, AAllowConfirmDialog, null, ACustomButtons)).Item1;
        /// <summary>
        /// Same as the view overload above but with an async confirm callback. AIcon, ACancelable
        /// and AOnCreate have no defaults here.
        /// </summary>
        public static async Task<DialogResult> Show(Page AOwner, View AView, string ATitle, MessageBoxButtons AButtons, MessageBoxIcon AIcon, bool ACancelable,
                                                    EventHandler<EventArgs> AOnCreate, Func<BasePopup, Task<bool>> AAllowConfirmDialogAsync,
                                                    Dictionary<DialogResult, string> ACustomButtons = null) =>
            (await Show<int>(AOwner, null, ATitle, AButtons, AIcon, ACancelable, AView, AOnCreate, null, -1, null, null, AAllowConfirmDialogAsync, ACustomButtons)).Item1;

        /// <summary>
        /// Action-sheet selection that returns the DialogResult and the chosen item, or Cancel and
        /// default(T) when nothing is picked.
        /// </summary>
        public static async Task<Tuple<DialogResult, T>> Select<T>(Page AOwner, IEnumerable<T> AItems, string ATitle, int ASelectedItem = -1, 
                                                                   MessageBoxIcon AIcon = MessageBoxIcon.None, bool ACancelable = false, Dictionary<DialogResult, string> ACustomButtons = null)
        {
            Tuple<DialogResult, int, T> oResult = await Show<T>(AOwner, null, ATitle, MessageBoxButtons.OKCancel, AIcon, ACancelable, null, null, AItems, ASelectedItem, null, null, null, ACustomButtons);
            return Tuple.Create(oResult.Item1, oResult.Item3);
        }
        /// <summary>
        /// String variant that returns the chosen index instead of the item, with -1 when cancelled
        /// or unmatched.
        /// </summary>
        public static async Task<Tuple<DialogResult, int>> Select(Page AOwner, IEnumerable<string> AItems, string ATitle, int ASelectedItem = -1, 
                                                                  MessageBoxIcon AIcon = MessageBoxIcon.None, bool ACancelable = false, Dictionary<DialogResult, string> ACustomButtons = null)
        {
            Tuple<DialogResult, int, string> oResult = await Show<string>(AOwner, null, ATitle, MessageBoxButtons.OKCancel, AIcon, ACancelable, null, null, AItems, ASelectedItem, null, null, null, ACustomButtons);
            return Tuple.Create(oResult.Item1, oResult.Item2);
        }

        /// <summary>
        /// Fluent builder for a parameter form. The caller chains AddControl with one As* call per
        /// row, may add callbacks and styles, and then calls ShowDialog. Controls keep their order
        /// as grid rows, and inputs keep their order in the returned values.
        /// </summary>
        public class ParamFormHelper
        {
            public enum ParamControlType { Divider, Label, Edit, CheckBox, ComboBox, DateTime, DateRange, RadioGroup, SeekBar}
            /// <summary>
            /// Only these types honor the Required flag. AddParamControl, PrepareAndShowDialog and
            /// ConfirmDialog_GetValues all test CanBeRequired before treating a control as
            /// required.
            /// </summary>
            private static ParamControlType[] cRequireAllowedControls = new ParamControlType[] { ParamControlType.Edit, ParamControlType.ComboBox, ParamControlType.DateTime, ParamControlType.DateRange };
            /// <summary>
            /// One form row. It holds its settings, the input view built by CreateControl, and
            /// Value, which starts as the initial value and is overwritten with the user's entry by
            /// SaveEditValues.
            /// </summary>
            public class ParamControl
            {
                internal bool FIsLegend = false;
                /// <summary>
                /// The builder that As* methods register with and return, which lets the chain
                /// continue.
                /// </summary>
                internal ParamFormHelper FOwner;
                /// <summary>
                /// Null until CreateControl builds an input. SaveEditValues and the focus call in
                /// the required check cast and use it.
                /// </summary>
                internal View FView;
                internal ParamControlType ControlType { get; set; }
                internal string Glyph { get; set; }
                internal string GlyphFontFamily { get; set; }
                internal int? GlyphSize { get; set; }
                internal bool Required { get; set; }
                public bool CanBeRequired => cRequireAllowedControls.IsInSetOfValues(ControlType);
                internal int TextSize {get; set;}
                internal int MaxLines { get; set; }
                internal int[] Margin {get; set;}
                internal string AutomationId {get; set;}
                internal TextAlignment HorizontalTextAlignment { get; set; }
                internal TextAlignment VerticalTextAlignment { get; set; }
                /// <summary>
                /// Type-specific settings keyed by small integers. Edit uses 1 to 6 for keyboard,
                /// hint, password flag, max length, allowed characters and clear button. CheckBox
                /// uses 1 for text and 2 for style. ComboBox uses 1 for items, 2 for title and 3
                /// for value type. CreateControl and SaveEditValues read these same keys, so they
                /// must stay in step.
                /// </summary>
                internal Dictionary<int, object> CustomAttributes { get; set; }
                internal object Value {get; set;}

                /// <summary>
                /// The type starts as Label, and GlyphSize stays null, so CreateControl falls back
                /// to DialogTextFontSize for the glyph.
                /// </summary>
                internal ParamControl(ParamFormHelper AOwner, string AGlyph=null, object AValue=null, int ATextSize=-1, int AMaxLines=1, bool ARequired=false, string AName=null, int[] AMargin=null, 
                                      TextAlignment AHorizontalTextAlignment = TextAlignment.Start, TextAlignment AVerticalTextAlignment = TextAlignment.Center, bool AIsRequiredLegend=false)
                {
                    FOwner = AOwner;
                    Glyph = AGlyph; Value = AValue; Required = ARequired; TextSize = ATextSize; MaxLines=AMaxLines; Margin = AMargin;
                    AutomationId = AName; VerticalTextAlignment = AVerticalTextAlignment; HorizontalTextAlignment=AHorizontalTextAlignment;
                    FIsLegend = AIsRequiredLegend;
                    ControlType=ParamControlType.Label;
                    CustomAttributes = new Dictionary<int, object>();
                    FView = null;
                }

                /// <summary>
                /// Each As* method adds fixed keys with Dictionary.Add, so calling a second As*
                /// method on the same control throws ArgumentException for the duplicate key.
                /// </summary>
                internal ParamFormHelper AsSeparator(int AHeight, Color? AColor)
                {
                    ControlType=ParamControlType.Divider;
                    CustomAttributes.Add(1, AHeight);
                    CustomAttributes.Add(2, AColor);
                    return FOwner.AddParamControl(this);
                }
                public ParamFormHelper AsLabel()
                {
                    ControlType=ParamControlType.Label;
                    return FOwner.AddParamControl(this);
                }
                /// <summary>
                /// A negative or zero AMaxLength leaves the Entry unlimited, and a null or empty
                /// AAllowedChars adds no input filter. CreateControl checks both values.
                /// </summary>
                public ParamFormHelper AsEdit(Keyboard AKeyboard = null, string AHintText=null, bool AIsPassword=false, int AMaxLength=-1, string AAllowedChars = null, ClearButtonVisibility AClearButtonVisibility = ClearButtonVisibility.WhileEditing) 
                {
                    ControlType=ParamControlType.Edit; 
                    CustomAttributes.Add(1, AKeyboard); CustomAttributes.Add(2, AHintText); CustomAttributes.Add(3, AIsPassword); CustomAttributes.Add(4, AMaxLength); CustomAttributes.Add(5, AAllowedChars); CustomAttributes.Add(6, AClearButtonVisibility);
                    return FOwner.AddParamControl(this);
                }
                public ParamFormHelper AsCheckBox(string AText, CheckBoxControlStyles AControlStyle=CheckBoxControlStyles.Switch)
                {
                    ControlType=ParamControlType.CheckBox;
                    CustomAttributes.Add(1, AText); CustomAttributes.Add(2, AControlStyle);
                    return FOwner.AddParamControl(this);
                }
                /// <summary>
                /// AItemsList may hold any objects, including enum values. CreateControl turns them
                /// into display strings.
                /// </summary>
                public ParamFormHelper AsComboBox(System.Collections.IEnumerable AItemsList, string ATitle=null, ComboboxValueType AValueType=ComboboxValueType.Index)
                {
                    ControlType=ParamControlType.ComboBox;
                    CustomAttributes.Add(1, AItemsList); CustomAttributes.Add(2, ATitle); CustomAttributes.Add(3, AValueType);
                    return FOwner.AddParamControl(this);
                }
                private ParamFormHelper AsRadioGroup(object[] AItemsList, Dictionary<string, string> AReplacePatterns=null, int? ATextMaxLines=null, int? AMinHeight=null)
                {
                    ControlType=ParamControlType.RadioGroup;
                    CustomAttributes.Add(1, AItemsList); CustomAttributes.Add(2, AReplacePatterns); CustomAttributes.Add(3, ATextMaxLines); CustomAttributes.Add(4, AMinHeight);
                    return FOwner.AddParamControl(this);
                }
            }

            /// <summary>
            /// Page whose Navigation shows the popup.
            /// </summary>
            private Page FOwner;
            /// <summary>
            /// Used to show the toast when a required field is empty.
            /// </summary>
            private BaseConfig FConf;
            private string FCaption;
            private bool FCancelable;
            /// <summary>
            /// Set by AddParamControl when a requirable control is marked Required. It turns on
            /// both the legend row and the required check.
            /// </summary>
            private bool FHasRequiredFields = false;
            private Size? FDialogSize = null;
            /// <summary>
            /// Only tested for null or empty to choose between MessageBoxIcon.None and Custom. The
            /// glyph text itself is not passed to Show.
            /// </summary>
            private string FGlyph = null;
            private Color FBackColor = Color.White;
            private Color FCaptionColor = Color.Black;
            private Color FDefaultForeColor = Xamarin.Forms.Color.Black;
            private string FDefaultGlyphFontFamily = "ico";
            /// <summary>
            /// Both callbacks receive the popup and a copy of the values gathered by
            /// SaveEditValues. They run in ConfirmDialog_GetValues, sync first.
            /// </summary>
            private Func<BasePopup, object[], bool> FAllowConfirmDialog = null;
            private Func<BasePopup, object[], Task<bool>> FAllowConfirmDialogAsync = null;
            /// <summary>
            /// When true, the required-field check is skipped and the callbacks alone decide
            /// whether the dialog may close.
            /// </summary>
            private bool FOverrideRequirementTest = false;
            private string FRequiredText = "*";
            private Color? FRequiredColorARGB = null;
            private MessageBoxButtons FDialogButtons = MessageBoxButtons.OKCancel;
            private Dictionary<DialogResult, string> FCustomButtonsText = null;
            private EventHandler<EventArgs> FOnCreate=null;
            private List<ParamControl> FParamControls = new List<ParamControl>();
            /// <summary>
            /// Holds one value per Edit, CheckBox and ComboBox control, in control order. Labels
            /// add nothing, so positions here differ from control positions. For a label, an edit
            /// and a checkbox the array is [text, bool].
            /// </summary>
            private List<object> FResults = new List<object>();

            /// <summary>
            /// Created through ConstructQuery or the password helpers below.
            /// </summary>
            internal ParamFormHelper(Page AOwner, BaseConfig AConf, string ACaption, bool ACancelable, Size? ADialogSize=null)
            {
                FOwner = AOwner;
                FConf = AConf;
                FCaption = ACaption;
                FCancelable = ACancelable;
                FDialogSize = ADialogSize;
            }

            /// <summary>
            /// The sync and async setters each overwrite FOverrideRequirementTest, so the last call
            /// decides it. Both callbacks can be set at once.
            /// </summary>
            public ParamFormHelper AddAllowConfirmDialogFunc(Func<BasePopup, object[], bool> AAllowConfirmDialog, bool AOverrideRequirementTest = false)
            {
                FAllowConfirmDialog = AAllowConfirmDialog;
                FOverrideRequirementTest = AOverrideRequirementTest;
                return this;
            }
            public ParamFormHelper AddAllowConfirmDialogFunc(Func<BasePopup, object[], Task<bool>> AAllowConfirmDialog, bool AOverrideRequirementTest = false)
            {
                FAllowConfirmDialogAsync = AAllowConfirmDialog;
                FOverrideRequirementTest = AOverrideRequirementTest;
                return this;
            }

            /// <summary>
            /// Changes the marker shown beside required rows. A null color falls back to red in
            /// CreateRequired.
            /// </summary>
            public ParamFormHelper SetRequiredStyle(string AText="*", Color? AColorARGB=null)
            {
                FRequiredText = AText;
                FRequiredColorARGB = AColorARGB;
                return this;
            }
            public ParamFormHelper SetDialogButtons(MessageBoxButtons ADialogButtons = MessageBoxButtons.OKCancel)
            {
                FDialogButtons = ADialogButtons;
                return this;
            }
            public ParamFormHelper SetCustomButtonsText(Dictionary<DialogResult, string> ACustomButtonsText)
            {
                FCustomButtonsText = ACustomButtonsText;
                return this;
            }
            public ParamFormHelper AddOnCreateEvent(EventHandler<EventArgs> AOnCreate)
            {
                FOnCreate = AOnCreate;
                return this;
            }

            /// <summary>
            /// The only place controls join the form. The Required flag counts only for types
            /// listed in cRequireAllowedControls.
            /// </summary>
            private ParamFormHelper AddParamControl(ParamControl AControl)
            {
                FParamControls.Add(AControl);
                if (AControl.Required && AControl.CanBeRequired)
                    FHasRequiredFields = true;
                return this;
            }
            /// <summary>
            /// Returns the new ParamControl rather than the builder. The control is not part of the
            /// form until one of its As* methods is called.
            /// </summary>
            public ParamControl AddControl(string AGlyph=null, object AValue=null, int ATextSize=-1, int AMaxLines=1, bool ARequired=false, string AName=null, int[] AMargin=null,
                                           TextAlignment AHorizontalTextAlignment = TextAlignment.Start, TextAlignment AVerticalTextAlignment = TextAlignment.Center) =>
                new ParamControl(this, AGlyph, AValue, ATextSize, AMaxLines, ARequired, AName, AMargin, AHorizontalTextAlignment, AVerticalTextAlignment);
            private ParamFormHelper AddSeparator(int AHeight = 1, Color? AColorARGB = null, int[] AMargin = null) =>
                new ParamControl(this, null, null, -1, 1, false, null, AMargin).AsSeparator(AHeight, AColorARGB);

            /// <summary>
            /// Builds one horizontal row made of an optional glyph, a label for the Label and
            /// CheckBox types, and then the input view stored in FView.
            /// </summary>
            private StackLayout CreateControl(ParamControl AControl)
            {
                StackLayout result = new StackLayout { Orientation = StackOrientation.Horizontal };
                // One value gives a uniform margin, two give horizontal and vertical, and four or
                // more use the first four as left, top, right and bottom. Any other length keeps
                // the default margin.
                if (AControl.Margin?.Length == 1)
                    result.Margin = new Thickness(AControl.Margin[0]);
                else if (AControl.Margin?.Length ==2)
                    result.Margin = new Thickness(AControl.Margin[0], AControl.Margin[1]);
                else if (AControl.Margin?.Length > 3)
                    result.Margin = new Thickness(AControl.Margin[0], AControl.Margin[1], AControl.Margin[2], AControl.Margin[3]);

                alnenexAwesomeImage oGlyph = null;
                if (AControl.Glyph != null)
                {
                    oGlyph = new alnenexAwesomeImage
                    {
                        Glyph = AControl.Glyph,
                        GlyphSize = AControl.GlyphSize ?? (int)DialogTextFontSize,
                        GlyphColor = FDefaultForeColor,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center
                    };
                    result.Children.Add(oGlyph);
                }

                Label oLabel = null;
                // Only Label and CheckBox rows get a text label. The switch below writes into
                // oLabel only for those two types.
                if (AControl.ControlType.IsInSetOfValues(ParamControlType.Label, ParamControlType.CheckBox))
                {
                    oLabel = new Label()
                    {
                        HorizontalTextAlignment = AControl.HorizontalTextAlignment,
                        VerticalTextAlignment = AControl.VerticalTextAlignment,
                        TextColor = FDefaultForeColor,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center
                    };
                    // MaxLines of zero or less leaves the label's line count unset.
                    if (AControl.MaxLines > 0)
                        oLabel.MaxLines = AControl.MaxLines;
                    if (AControl.TextSize>0)
                        oLabel.FontSize = AControl.TextSize;
                    else
                        oLabel.FontSize = DialogTextFontSize;
                    result.Children.Add(oLabel);
                }

                switch (AControl.ControlType)
                {
                case ParamControlType.Label:
                    oLabel.Text = AControl.Value?.ToString(); 
                    break;
                case ParamControlType.CheckBox:
                    oLabel.Text = AControl.CustomAttributes[1]?.ToString();
                    // The initial state comes from ParseAsBool on Value, with false as the
                    // fallback and the listed tokens as the accepted spellings.
                    if ((CheckBoxControlStyles)AControl.CustomAttributes[2] == CheckBoxControlStyles.CheckBox)
                        AControl.FView = new CheckBox { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, IsChecked = AControl.Value.ParseAsBool(false, "1;true;t;yes;y;ano;a") };
                    else
                        AControl.FView= new Switch { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, IsToggled = AControl.Value.ParseAsBool(false, "1;true;t;yes;y;ano;a") };

                    // Tapping the label or the glyph toggles the box or switch, but only while the
                    // view is enabled. The handler reads the style again, so it matches the view
                    // that was actually created.
                    TapGestureRecognizer oTapGesture = new TapGestureRecognizer();
                    oTapGesture.Tapped += (b, e) => 
                    {
                        if (AControl.FView.IsEnabled)
                        {
                            if ((CheckBoxControlStyles)AControl.CustomAttributes[2] == CheckBoxControlStyles.CheckBox)
                                ((CheckBox)AControl.FView).IsChecked = !((CheckBox)AControl.FView).IsChecked;
                            else
                                ((Switch)AControl.FView).IsToggled = !((Switch)AControl.FView).IsToggled;
                        }
                    };
                    if (oGlyph != null)
                        oGlyph.GestureRecognizers.Add(oTapGesture);
                    oLabel.GestureRecognizers.Add(oTapGesture);
                    break;
                case ParamControlType.Edit:
                    // The hint goes to Placeholder, and the password flag and clear-button setting
                    // are unboxed straight from keys 3 and 6.
                    Entry oEdt = new Entry()
                    {
                        HorizontalTextAlignment = AControl.HorizontalTextAlignment, 
                        VerticalTextAlignment = AControl.VerticalTextAlignment,
                        TextColor = FDefaultForeColor, 
                        Text = AControl.Value?.ToString(), Placeholder = AControl.CustomAttributes[2]?.ToString(),
                        IsPassword = (bool)AControl.CustomAttributes[3], ClearButtonVisibility = (ClearButtonVisibility)AControl.CustomAttributes[6],
                        HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center
                    };
                    if (AControl.TextSize > 0)
                        oEdt.FontSize = AControl.TextSize;
                    else
                        oEdt.FontSize = DialogTextFontSize;
                    if (AControl.CustomAttributes[1] != null)
                        oEdt.Keyboard = (Keyboard)AControl.CustomAttributes[1];
                    if ((int)AControl.CustomAttributes[4] > 0)
                        oEdt.MaxLength = (int)AControl.CustomAttributes[4];
                    // With an allowed-character list, any change that brings in a character
                    // outside the list is undone by restoring the old text. Clearing the field is
                    // always allowed. With the list "0123456789", typing "12a" brings the field
                    // back to "12".
                    if (((string)AControl.CustomAttributes[5]).ToStringDef("") != "")
                    {
                        char[] aMask = AControl.CustomAttributes[5].ToString().ToCharArray();
                        oEdt.TextChanged += delegate (System.Object sender, TextChangedEventArgs e)
                        {
                            if (e.NewTextValue.ToStringDef("") != "" && e.NewTextValue.ToCharArray().Any(x => !x.IsInSetOfValues(aMask)))
                                oEdt.Text = e.OldTextValue;
                        };
                    }
                    AControl.FView = oEdt;
                    break;
                case ParamControlType.ComboBox:
                    // Each item becomes a display string through ToStringDef.
                    List<string> oItems = ((System.Collections.IEnumerable)AControl.CustomAttributes[1]).Cast<object>().Select(x=>x.ToStringDef(string.Empty)).ToList();
                    try
                    {
                        // When the first item is an enum, the display strings are replaced by
                        // GetDescription for every item. Any exception there is swallowed and the
                        // plain strings are kept.
                        if (oItems?.Count() > 0 && ((System.Collections.IEnumerable)AControl.CustomAttributes[1]).Cast<object>().ToArray()[0].GetType().IsEnum)
                            oItems = ((System.Collections.IEnumerable)AControl.CustomAttributes[1]).Cast<object>().Select(x => ((Enum)x).GetDescription()).ToList();
                    }
                    catch
                    {
                    }
                    Picker oPkr = new Picker()
                    {
                        HorizontalTextAlignment = AControl.HorizontalTextAlignment,
                        VerticalTextAlignment = AControl.VerticalTextAlignment,
                        TextColor = FDefaultForeColor, ItemsSource = oItems,
                        Title = (string)AControl.CustomAttributes[2],
                        HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center
                    };
                    if (AControl.TextSize > 0)
                        oPkr.FontSize = AControl.TextSize;
                    else
                        oPkr.FontSize = DialogTextFontSize;
                    // In Item mode the Value is compared with the display strings, so only a
                    // matching string selects a row. In Index mode Value must be a boxed int; for
                    // example, 2 selects the third item. Otherwise nothing is selected.
                    if (oItems?.Count>0)
                    {
                        ComboboxValueType oValueType =(ComboboxValueType)AControl.CustomAttributes[3];
                        if (oValueType == ComboboxValueType.Item && ((IEnumerable<object>)oItems).Contains(AControl.Value))
                            oPkr.SelectedItem = AControl.Value;
                        else if (oValueType == ComboboxValueType.Index && AControl.Value is int)
                            oPkr.SelectedIndex = (int)AControl.Value;
                        else
                            oPkr.SelectedIndex = -1;
                    }
                    AControl.FView = oPkr;
                    break;
                }

                // A control without a name gets its type plus its 1-based position among all
                // controls. For example, a second row of type Edit gets "Edit2".
                if (AControl.FView != null)
                {
                    if (AControl.AutomationId == null && FParamControls.Contains(AControl))
                        AControl.AutomationId = AControl.ControlType.ToString()+(FParamControls.IndexOf(AControl)+1).ToString();
                    AControl.FView.AutomationId = AControl.AutomationId;
                    result.Children.Add(AControl.FView);
                }

                return result;
            }

            /// <summary>
            /// Builds either the per-row marker or, when AIsInfo is set, the legend row text, which
            /// says whether all fields or only the marked ones are required.
            /// </summary>
            private View CreateRequired(bool AIsInfo=false, bool AIsAllRequired=false)
            {
                Label oLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = FRequiredColorARGB ?? Xamarin.Forms.Color.Red,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Text = AIsInfo ? (AIsAllRequired ? Resources.Strings.dlg_all_required : Resources.Strings.dlg_required) : FRequiredText
                };
                oLabel.FontSize = MessageBoxEx.DialogTextFontSize;
                return oLabel;
            }

            /// <summary>
            /// Copies each live input into the control's Value and into FResults. It casts FView by
            /// type, so it must run only after CreateControl has built the views.
            /// </summary>
            private void SaveEditValues()
            {
                FResults.Clear();
                for (int i = 0; i<FParamControls.Count; i++)
                {
                    switch (FParamControls[i].ControlType)
                    {
                    case ParamControlType.Divider:
                    case ParamControlType.Label:
                        break;
                    case ParamControlType.Edit:
                        FResults.Add(FParamControls[i].Value=((Entry)FParamControls[i].FView).Text);
                        break;
                    case ParamControlType.CheckBox:
                        if ((CheckBoxControlStyles)FParamControls[i].CustomAttributes[2] == CheckBoxControlStyles.CheckBox)
                            FResults.Add(FParamControls[i].Value = ((CheckBox)FParamControls[i].FView).IsChecked);
                        else
                            FResults.Add(FParamControls[i].Value = ((Switch)FParamControls[i].FView).IsToggled);
                        break;
                    case ParamControlType.ComboBox:
                        if ((ComboboxValueType)FParamControls[i].CustomAttributes[3] == ComboboxValueType.Index)
                            FResults.Add(FParamControls[i].Value = ((Picker)FParamControls[i].FView).SelectedIndex);
                        else
                            FResults.Add(FParamControls[i].Value = ((Picker)FParamControls[i].FView).SelectedItem);
                        break;
                    case ParamControlType.RadioGroup:
                        break;
                    }
                }
            }
            /// <summary>
            /// Passed as the popup's async confirm callback. It gathers the values, lets the sync
            /// and then the async callback refuse, and finally checks required fields unless the
            /// check was overridden. Returning false keeps the popup open.
            /// </summary>
            private async Task<bool> ConfirmDialog_GetValues(BasePopup APopup)
            {
                SaveEditValues();

                bool bResult = true;
                if (FAllowConfirmDialog != null)
                    bResult = FAllowConfirmDialog(APopup, FResults.ToArray());

                if (!bResult)
                    return false;

                if (FAllowConfirmDialogAsync != null)
                    bResult = await FAllowConfirmDialogAsync(APopup, FResults.ToArray());

                if (!bResult || FOverrideRequirementTest)
                    return bResult;
                else
                {
                    if (FHasRequiredFields)
                    {
                        // The first required control whose value prints as empty, or an Index-mode
                        // combo box at -1, triggers the error toast and gets focus. Any failure in
                        // Focus is ignored.
                        foreach (ParamControl oControl in FParamControls.Where(x => x.CanBeRequired && x.Required))
                            if (oControl.Value.ToStringDef("") == "" ||
                                (oControl.ControlType == ParamControlType.ComboBox && (ComboboxValueType)oControl.CustomAttributes[3] == ComboboxValueType.Index && (int)oControl.Value == -1))
                            {
                                FConf.ShowToastError(Resources.Strings.err_required_is_empty);
                                try { oControl.FView.Focus(); } catch { }
                                return false;
                            }
                    }
                }
                return true;
            }

            /// <summary>
            /// Builds a fresh scroll view and grid on each call, one Auto row per control, with
            /// markers in column 1. The result goes through the popup path of Show, because no
            /// items are passed.
            /// </summary>
            private Task<Tuple<DialogResult, int, object>> PrepareAndShowDialog()
            {
                ScrollView oScroll = new ScrollView
                {
                    Margin = new Thickness(5),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
                    VerticalScrollBarVisibility = Xamarin.Forms.ScrollBarVisibility.Always
                };
                Grid oControlsGrid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection {
                        new ColumnDefinition{ Width = GridLength.Star},
                        new ColumnDefinition{ Width = GridLength.Auto }
                    },
                    RowDefinitions = new RowDefinitionCollection(),
                    ColumnSpacing = 1,
                    RowSpacing = 1,
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start
                };
                oScroll.Content = oControlsGrid;

                // True when no requirable control lacks Required, which also holds when the form
                // has no requirable controls. In that case the per-row markers are left out and
                // the legend says all fields are required.
                bool bAllRequired = !FParamControls.Where(x => x.CanBeRequired).Any(x => !x.Required);
                for (int i = 0; i < FParamControls.Count; i++)
                {
                    oControlsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    oControlsGrid.Children.Add(CreateControl(FParamControls[i]), 0, i);

                    if (!bAllRequired && FParamControls[i].Required && FParamControls[i].CanBeRequired)
                        oControlsGrid.Children.Add(CreateRequired(), 1, i);
                }
                if (FHasRequiredFields)
                {
                    // The legend goes into the row after the last control. No RowDefinition is
                    // added for it, so the grid creates that row itself.
                    oControlsGrid.Children.Add(CreateRequired(true, bAllRequired), 0, FParamControls.Count);
                    if (!bAllRequired)
                        oControlsGrid.Children.Add(CreateRequired(), 1, FParamControls.Count);
                }

                // Only the async confirm slot is used, and it wraps ConfirmDialog_GetValues, so
                // the builder's own sync and async callbacks both run through it.
                return MessageBoxEx.Show<object>(FOwner, null, FCaption, FDialogButtons, FGlyph.ToStringDef("")==""?MessageBoxIcon.None:MessageBoxIcon.Custom, 
                                                   FCancelable, oScroll, FOnCreate, null, -1, null, null,
                                                   async x => { return await ConfirmDialog_GetValues(x); }, FCustomButtonsText, FDialogSize);
            }
            /// <summary>
            /// With AGetDialogResult true the result array starts with the DialogResult, followed
            /// by the input values, whatever button closed the form. With false, Cancel, No or
            /// Abort returns null, a result of None shows the form again, and any other result
            /// returns the values alone.
            /// </summary>
            public async Task<object[]> ShowDialog(bool AGetDialogResult=true)
            {
                while (true)
                {
                    Tuple<DialogResult, int, object> oResult = await PrepareAndShowDialog();
                    if (AGetDialogResult)
                    {
                        // Values are gathered again after closing, so even a cancelled form
                        // returns what was typed.
                        SaveEditValues();
                        FResults.Insert(0, oResult.Item1);
                        return FResults.ToArray();
                    }
                    else if (oResult.Item1.IsInSetOfValues(new DialogResult[] { FDialogButtons == MessageBoxButtons.YesNoCancel ? DialogResult.No : DialogResult.Cancel,
                                                                                DialogResult.Cancel, DialogResult.No, DialogResult.Abort }))
                        return null;
                    else if (oResult.Item1 != DialogResult.None)
                        return FResults.ToArray();
                }
            }
        }

        /// <summary>
        /// Entry point for building a form. A null title falls back to the generic input-data
        /// caption.
        /// </summary>
        public static ParamFormHelper ConstructQuery(Page APage, BaseConfig AConfig, string ATitle=null, bool ACancelable=false, Size? ADialogSize=null) =>
            new ParamFormHelper(APage, AConfig, ATitle ?? Resources.Strings.dlg_input_data, ACancelable, ADialogSize);

        /// <summary>
        /// Shows one password Entry. Because ShowDialog(false) is used, oResult[0] is the typed
        /// text, and a cancelled dialog gives null and so false.
        /// </summary>
        public static async Task<bool> CheckPassword(Page APage, BaseConfig AConfig, string AEncryptedPswd=null, bool AAllowDefaultPswd=false)
        {
            object[] oResult = await new ParamFormHelper(APage, AConfig, Resources.Strings.dlg_password, false)
                .AddControl("key", null, -1, 1, false, null, null, TextAlignment.Start, TextAlignment.Center)
                .AsEdit(null, null, true, -1, null, ClearButtonVisibility.WhileEditing)
                .ShowDialog(false);
            
            if (oResult != null)
            {
                string sPsw = cExtensions.Encrypt(((string)oResult[0]).ToStringDef(""));
                // Input matches AEncryptedPswd, or DEFAULT_PSWD when no password is given. With
                // AAllowDefaultPswd the default is also accepted alongside a custom password.
                if (sPsw==(AEncryptedPswd ?? DEFAULT_PSWD) || (AAllowDefaultPswd && sPsw==DEFAULT_PSWD))
                    return true;
                // A wrong password shows a toast error and returns false without asking again.
                AConfig.DoLogError("CheckPassword", Resources.Strings.err_pswd_wrong, null, LogMessageType.Toast); return false;
            }
            return false;
        }

        /// <summary>
        /// Shows the old, new and repeat fields again until the user cancels or the input passes
        /// every check. The array holds the DialogResult at 0 and the three entries at 1 to 3.
        /// </summary>
        public static async Task<Tuple<bool, string>> ChangePassword(Page APage, BaseConfig AConfig, string AEncryptedOldPsw, bool ARequired=false, int AThemeResId=-1)
        {
            do
            {
                object[] oResult = await new ParamFormHelper(APage, AConfig, Resources.Strings.dlg_password_change, false)
                    .AddControl("key", null, -1, 1, false, null, null, TextAlignment.Start, TextAlignment.Center)
                    .AsEdit(null, Resources.Strings.dlg_password_old, true, -1, null, ClearButtonVisibility.WhileEditing)
                    .AddControl("key", null, -1, 1, false, null, null, TextAlignment.Start, TextAlignment.Center)
                    .AsEdit(null, Resources.Strings.dlg_password_new, true, -1, null, ClearButtonVisibility.WhileEditing)
                    .AddControl("key", null, -1, 1, false, null, null, TextAlignment.Start, TextAlignment.Center)
                    .AsEdit(null, Resources.Strings.dlg_password_verify, true, -1, null, ClearButtonVisibility.WhileEditing)
                    .ShowDialog();

                if (oResult != null)
                {
                    // Cancel returns false together with the unchanged old value. Other results go
                    // on to the checks.
                    if ((DialogResult)oResult[0] == DialogResult.Cancel)
                        return Tuple.Create(false, AEncryptedOldPsw);

                    string sOldPsw = ((string)oResult[1]).ToStringDef("").Encrypt().ToStringDef("");
                    string sNewPsw = ((string)oResult[2]).ToStringDef("").Encrypt().ToStringDef("");
                    string sCheckPsw = ((string)oResult[3]).ToStringDef("").Encrypt().ToStringDef("");
                    // The old-password check passes when the encrypted input equals the stored
                    // value, or when nothing is stored and the input matches DEFAULT_PSWD. Any
                    // other old value shows an error and the loop shows the form again.
                    if (sOldPsw != AEncryptedOldPsw.ToStringDef("") && (sOldPsw != DEFAULT_PSWD || AEncryptedOldPsw.ToStringDef("") != ""))
                        AConfig.DoLogError("ChangePassword", Resources.Strings.err_pswd_wrong, null, LogMessageType.Toast);
                    else if (sNewPsw != sCheckPsw)
                        AConfig.DoLogError("ChangePassword", Resources.Strings.err_pswd_mismatch, null, LogMessageType.Toast);
                    else if (sNewPsw=="" && (ARequired || (await AConfig.DoLogQuestion("ChangePassword", Resources.Strings.qu_pswd_clear, MessageBoxButtons.YesNo)!=DialogResult.Yes)))
                        AConfig.DoLogError("ChangePassword", Resources.Strings.err_pswd_empty, null, LogMessageType.Toast);
                    else
                        return Tuple.Create(true, sNewPsw);
                }
            }
            while (true);
        }
    }
}
