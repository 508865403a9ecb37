/*
 * Builds an abstract borderless WPF window that draws its own title bar and resize frame. On
 * initialization it turns off the system chrome and enables transparency. It then moves the
 * subclass's content into row 1 of a two-row grid, puts a bold label and a panel of minimize,
 * maximize and close buttons in row 0, and lays a 3x3 grid of transparent rectangles over
 * everything so their one-pixel edge cells can drive resizing. Dependency property callbacks push
 * later colour, title and visibility changes onto those created elements, and cached visibility
 * fields cover buttons that do not exist yet. Title bar dragging, mouse-captured edge resizing and
 * a native window procedure hook, attached once the handle exists, handle the rest of the
 * interaction.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using BelvaNex.NativeLib;
using Structures = BelvaNex.NativeLib.Structures;

#pragma warning disable CS0618 // Type or member is obsolete
namespace BelvaNex.Forex.Windows.Controls
{
    /// <summary>
    /// These part names are looked up by AttachToVisualTree when a template is applied; the label
    /// and buttons built in code use the same names.
    /// </summary>
    [TemplatePart(Name = "PART_TitleBar", Type = typeof(Control))]
    [TemplatePart(Name = "PART_Close", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Minimize", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Maximize", Type = typeof(Button))]
    public abstract class BreWindow : System.Windows.Window
    {
        #region PRIVATE FIELDS.

        /// <summary>
        /// Holds the eight resize rectangles and spans both rows and columns of titleBarGrid, so it
        /// covers the title bar and the content.
        /// </summary>
        private Grid frameGrid;
        /// <summary>
        /// Becomes the window's Content: row 0 holds the title label and button panel, row 1 holds
        /// the content the subclass supplied.
        /// </summary>
        private Grid titleBarGrid;

        private TitleBarButton closeButton;
        private TitleBarButton minimizeButton;
        private TitleBarButton maximizeButton;

        private Control titleBar;

        /// <summary>
        /// Cached visibilities written by ButtonVisibilityChanged so buttons created later in
        /// InitTitleBarButtons start in the right state; they stay Visible (the enum's zero value)
        /// unless a flag is actually changed to false.
        /// </summary>
        private Visibility closeButtonVisibility;
        private Visibility minimizeButtonVisibility;
        private Visibility maximizeButtonVisibility;

        /// <summary>
        /// One rectangle per edge and corner cell of frameGrid; the centre cell has none, so the
        /// frame grid, which has no background, lets clicks there reach the content underneath.
        /// </summary>
        private Rectangle rectTopLeft;
        private Rectangle rectTop;
        private Rectangle rectTopRight;
        private Rectangle rectLeft;
        private Rectangle rectRight;
        private Rectangle rectBottomLeft;
        private Rectangle rectBottom;
        private Rectangle rectBottomRight;

        /// <summary>
        /// True only between a left press and release on a frame rectangle, and only if Resizable
        /// was true at the moment of the press.
        /// </summary>
        private bool resizing;
        /// <summary>
        /// Loaded in InitWindow and read by key for the four title bar button templates; protected
        /// so subclasses can read from it too.
        /// </summary>
        protected ResourceDictionary windowResources;
        #endregion

        #region STATIC DEPENDENCY PROPERTIES.

        /// <summary>
        /// All four button brush properties share ButtonColorsChanged, which reapplies every brush
        /// to every existing button whichever one changed.
        /// </summary>
        public static readonly DependencyProperty TitleBarButtonMouseOverColorProperty =
            DependencyProperty.Register("TitleBarButtonMouseOverColor", typeof(Brush), typeof(BreWindow), new PropertyMetadata(Brushes.Gray, ButtonColorsChanged));
        public static readonly DependencyProperty TitleBarButtonPressedColorProperty =
            DependencyProperty.Register("TitleBarButtonPressedColor", typeof(Brush), typeof(BreWindow), new PropertyMetadata(Brushes.DarkGray, ButtonColorsChanged));

        public static readonly DependencyProperty TitleBarButtonForegroundProperty =
            DependencyProperty.Register("TitleBarButtonForeground", typeof(Brush), typeof(BreWindow), new PropertyMetadata(Brushes.Black, ButtonColorsChanged));
        public static readonly DependencyProperty TitleBarButtonBackgroundProperty =
            DependencyProperty.Register("TitleBarButtonBackground", typeof(Brush), typeof(BreWindow), new PropertyMetadata(Brushes.Transparent, ButtonColorsChanged));

        /// <summary>
        /// Both title bar brushes share TitleBarColorsChanged, which copies only the changed brush
        /// to the label.
        /// </summary>
        public static readonly DependencyProperty TitleBarForegroundProperty =
            DependencyProperty.Register("TitleBarForeground", typeof(Brush), typeof(BreWindow), new PropertyMetadata(Brushes.Black, TitleBarColorsChanged));
        public static readonly DependencyProperty TitleBarBackgroundProperty =
            DependencyProperty.Register("TitleBarBackground", typeof(Brush), typeof(BreWindow), new PropertyMetadata(Brushes.Transparent, TitleBarColorsChanged));

        /// <summary>
        /// Registered with BreWindow as owner, so this is a separate property from Window.Title;
        /// its value is shown by the title label and defaults to the text "Title".
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(BreWindow), new PropertyMetadata("Title", TitleChanged));

        /// <summary>
        /// Has no change callback: it is read when the resize cursors are assigned and at each
        /// resize press, so a later change alters whether dragging resizes but not the cursors
        /// already set.
        /// </summary>
        public static readonly DependencyProperty ResizableProperty =
            DependencyProperty.Register("Resizable", typeof(bool), typeof(BreWindow), new PropertyMetadata(true));

        /// <summary>
        /// The three flags share ButtonVisibilityChanged, which tells them apart by ea.Property.
        /// </summary>
        public static readonly DependencyProperty CloseableProperty =
            DependencyProperty.Register("Closeable", typeof(bool), typeof(BreWindow), new PropertyMetadata(true, ButtonVisibilityChanged));
        public static readonly DependencyProperty MaximizableProperty =
            DependencyProperty.Register("Maximizable", typeof(bool), typeof(BreWindow), new PropertyMetadata(true, ButtonVisibilityChanged));
        public static readonly DependencyProperty MinimizableProperty =
            DependencyProperty.Register("Minimizable", typeof(bool), typeof(BreWindow), new PropertyMetadata(true, ButtonVisibilityChanged));

        /// <summary>
        /// Marks unsaved state by adding or removing a trailing asterisk on Title.
        /// </summary>
        public static readonly DependencyProperty ContentChangedProperty =
            DependencyProperty.Register("ContentChanged", typeof(bool), typeof(BreWindow), new PropertyMetadata(false, ContentChangedCallback));

        
        /// <summary>
        /// Example: with Title "Report", setting ContentChanged to true gives "Report*", and
        /// setting it back to false gives "Report". The callback fires only when the value actually
        /// changes, so setting true twice does not add a second asterisk. When the title is null,
        /// appending gives "*".
        /// </summary>
        private static void ContentChangedCallback(DependencyObject source, DependencyPropertyChangedEventArgs ea)
        {
            BreWindow window = source as BreWindow;
            if (window != null)
            {
                if ((bool)ea.NewValue)
                {
                    window.Title += "*";
                }
                else
                {
                    // A null or empty title has nothing to strip; when the flag turns off, exactly
                    // one trailing asterisk is removed.
                    if (!string.IsNullOrEmpty(window.Title))
                    {
                        if (window.Title.EndsWith("*"))
                        {
                            window.Title = window.Title.Remove(window.Title.Length - 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps true to Visible and false to Collapsed, so a hidden button also gives up its space
        /// in the button panel. The result is cached in the field and applied at once only if that
        /// button has already been built.
        /// </summary>
        private static void ButtonVisibilityChanged(DependencyObject source, DependencyPropertyChangedEventArgs ea)
        {
            BreWindow window = source as BreWindow;
            if (window != null)
            {
                if (ea.Property == CloseableProperty)
                {
                    window.closeButtonVisibility = (bool)ea.NewValue ? Visibility.Visible : Visibility.Collapsed;
                    if (window.closeButton != null)
                    {
                        window.closeButton.Visibility = window.closeButtonVisibility;
                    }
                }

                else if (ea.Property == MinimizableProperty)
                {
                    window.minimizeButtonVisibility = (bool)ea.NewValue ? Visibility.Visible : Visibility.Collapsed;
                    if (window.minimizeButton != null)
                    {
                        window.minimizeButton.Visibility = window.minimizeButtonVisibility;
                    }
                }

                else if (ea.Property == MaximizableProperty)
                {
                    window.maximizeButtonVisibility = (bool)ea.NewValue ? Visibility.Visible : Visibility.Collapsed;
                    if (window.maximizeButton != null)
                    {
                        window.maximizeButton.Visibility = window.maximizeButtonVisibility;
                    }
                }
            }
        }

        /// <summary>
        /// Null checks let this run safely when brushes are set before CreateTitleBar has built the
        /// buttons; the buttons read the brushes when they are created.
        /// </summary>
        private static void ButtonColorsChanged(DependencyObject source, DependencyPropertyChangedEventArgs ea)
        {
            BreWindow window = source as BreWindow;
            if (window != null)
            {
                if (window.closeButton != null) ChangeTitleBarButtonColors(window, window.closeButton);
                if (window.maximizeButton != null) ChangeTitleBarButtonColors(window, window.maximizeButton);
                if (window.minimizeButton != null) ChangeTitleBarButtonColors(window, window.minimizeButton);
            }
        }

        /// <summary>
        /// Does nothing before the label exists; InitTitleBarTextBlock reads both brushes when it
        /// builds the label.
        /// </summary>
        private static void TitleBarColorsChanged(DependencyObject source, DependencyPropertyChangedEventArgs ea)
        {
            BreWindow window = source as BreWindow;
            if (window != null && window.titleBar != null)
            {
                if (ea.Property == TitleBarBackgroundProperty) window.titleBar.Background = (Brush)ea.NewValue;
                if (ea.Property == TitleBarForegroundProperty) window.titleBar.Foreground = (Brush)ea.NewValue;
            }
        }

        /// <summary>
        /// Updates only when titleBar is a Label, which is the type InitTitleBarTextBlock creates;
        /// before that, the label picks up Title when it is constructed.
        /// </summary>
        private static void TitleChanged(DependencyObject source, DependencyPropertyChangedEventArgs ea)
        {
            BreWindow window = source as BreWindow;
            if (window != null)
            {
                Label label = window.titleBar as Label;
                if (label != null) label.Content = ea.NewValue;
            }
        }

        #endregion

        #region DEPENDANCY PROPERTIES.

        public Brush TitleBarButtonMouseOverColor
        {
            get => (Brush)GetValue(TitleBarButtonMouseOverColorProperty);
            set => SetValue(TitleBarButtonMouseOverColorProperty, value);
        }

        public Brush TitleBarButtonPressedColor
        {
            get => (Brush)GetValue(TitleBarButtonPressedColorProperty);
            set => SetValue(TitleBarButtonPressedColorProperty, value);
        }

        public Brush TitleBarButtonForeground
        {
            get => (Brush)GetValue(TitleBarButtonForegroundProperty);
            set => SetValue(TitleBarButtonForegroundProperty, value);
        }

        public Brush TitleBarButtonBackground
        {
            get => (Brush)GetValue(TitleBarButtonBackgroundProperty);
            set => SetValue(TitleBarButtonBackgroundProperty, value);
        }

        public Brush TitleBarForeground
        {
            get => (Brush)GetValue(TitleBarForegroundProperty);
            set => SetValue(TitleBarForegroundProperty, value);
        }

        public Brush TitleBarBackground
        {
            get => (Brush)GetValue(TitleBarBackgroundProperty);
            set => SetValue(TitleBarBackgroundProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }


        public bool Resizable
        {
            get => (bool)GetValue(ResizableProperty);
            set => SetValue(ResizableProperty, value);
        }

        /// <summary>
        /// This wrapper reads and writes the maximize button's Visibility directly rather than
        /// MaximizableProperty, so it needs the button to exist, which is true only after
        /// OnInitialized has run CreateTitleBar. TitleBarMouseDown uses it to decide whether a
        /// double-click toggles the window state.
        /// </summary>
        public bool Maximizable
        {
            get => maximizeButton.Visibility == Visibility.Visible;
            set
            {
                if (value)
                {
                    maximizeButton.Visibility = Visibility.Visible;
                }
                else
                {
                    maximizeButton.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Like Maximizable, this works on the minimize button directly and needs CreateTitleBar to
        /// have run.
        /// </summary>
        public bool Minimizable
        {
            get => minimizeButton.Visibility == Visibility.Visible;
            set
            {
                if (value)
                {
                    minimizeButton.Visibility = Visibility.Visible;
                }
                else
                {
                    minimizeButton.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Like Maximizable, this works on the close button directly and needs CreateTitleBar to
        /// have run.
        /// </summary>
        public bool Closeable
        {
            get => closeButton.Visibility == Visibility.Visible;
            set
            {
                if (value)
                {
                    closeButton.Visibility = Visibility.Visible;
                }
                else
                {
                    closeButton.Visibility = Visibility.Collapsed;
                }
            }
        }

        [Obsolete("This property is obsolete. Please use BreWindow.Resizable instead.")]
        public new ResizeMode ResizeMode
        {
            get => base.ResizeMode;
            private set => base.ResizeMode = value;
        }

        /// <summary>
        /// The setter is private; InitWindow fixes the style at None so only the drawn chrome is
        /// visible.
        /// </summary>
        public new WindowStyle WindowStyle
        {
            get => base.WindowStyle;
            private set => base.WindowStyle = value;
        }

        /// <summary>
        /// The setter is private; InitWindow sets it to true. WPF accepts a transparent window only
        /// when WindowStyle is None, and only before the window is shown.
        /// </summary>
        public new bool AllowsTransparency
        {
            get => base.AllowsTransparency;
            private set => base.AllowsTransparency = value;
        }

        public bool ContentChanged
        {
            get => (bool)GetValue(ContentChangedProperty);
            set => SetValue(ContentChangedProperty, value);
        }


        #endregion

        #region METHODS.

        /// <summary>
        /// OnInitialized runs after the subclass's XAML content has been assigned, so Content
        /// already holds it when CreateTitleBar wraps it. InitWindow must come first because the
        /// button templates are read from windowResources.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            InitWindow();
            CreateTitleBar();
        }

        /// <summary>
        /// Runs when a template is applied; it wires handlers onto any named template parts as well
        /// as the code-built chrome.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            AttachToVisualTree();
        }

        /// <summary>
        /// Each part is optional, and any missing part is simply skipped. GetTemplateChild searches
        /// only the applied template, so the buttons built in code are not wired twice by this
        /// method.
        /// </summary>
        private void AttachToVisualTree()
        {
            if (GetTemplateChild("PART_Close") is Button btnClose)
            {
                btnClose.Click += CloseButtonClick;
            }
            if (GetTemplateChild("PART_Minimize") is Button btnMinimize)
            {
                btnMinimize.Click += MinimizeButtonClick;
            }
            if (GetTemplateChild("PART_Maximize") is Button btnMaximize)
            {
                btnMaximize.Click += MaximizeButtonClick;
            }
            if (GetTemplateChild("PART_TitleBar") is Control titleBar)
            {
                titleBar.MouseDown += TitleBarMouseDown;
                titleBar.MouseMove += TitleBarMouseMove;
            }
        }

        /// <summary>
        /// Irá iniciar as configurações da janela referentes ao chrome.
        /// </summary>
        private void InitWindow()
        {
            // WindowStyle is set to None before AllowsTransparency is set to true, because WPF
            // rejects transparency with any other style.
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            AllowsTransparency = true;
            // Relative pack URI to a XAML dictionary compiled into this assembly; it must provide
            // the keys CloseButton, MaximizeButton, RestoreButton and MinimizeButton.
            windowResources = new ResourceDictionary();
            windowResources.Source = new Uri("/BelvaNex.Forex.Windows.Controls;component/Templates/BreTitleBarButtons.xaml", UriKind.Relative);
            // StateChanged keeps the maximize button's template in step with the window state;
            // SourceInitialized is the earliest point where the native handle exists for the hook.
            this.StateChanged += BreWindowStateChanged;
            this.SourceInitialized += BreWindowSourceInitialized;


        }

        /// <summary>
        /// Cria a barra o frame e os botões da janela.
        /// </summary>
        private void CreateTitleBar()
        {
            // Order matters: the grid must exist before children are added, the title bar must be
            // in place before the content moves into row 1, and the frame grid goes in last so it
            // sits on top.
            InitTitleBarGrid();
            AddTitleBarChildren();
            SwitchWindowContent();
            InitFrameGrid();
        }

        /// <summary>
        /// Realiza a troca do conteúdo da janela.
        /// </summary>
        private void SwitchWindowContent()
        {
            // The original content is detached from the window's logical tree before it is
            // re-parented into the grid. The content must be a UIElement; a plain object such as a
            // string, or null, fails at the cast or at Grid.SetRow.
            RemoveLogicalChild(Content);
            UIElement windowContent = (UIElement)Content;
            // Row 1 spanning both columns gives the content the full width below the title bar.
            Grid.SetRow(windowContent, 1);
            Grid.SetColumnSpan(windowContent, 2);
            titleBarGrid.Children.Add(windowContent);
            // Replacing Content with the grid makes the drawn chrome and the original content a
            // single tree.
            Content = titleBarGrid;
        }

        /// <summary>
        /// Adiciona o elemento que representa a barra superior, e seus filhos.
        /// </summary>
        private void AddTitleBarChildren()
        {
            InitTitleBarTextBlock();
            // Column 1 has Auto width, so the panel takes exactly the buttons' width and the label
            // stretches over the rest. Buttons appear left to right in the order they are added.
            WrapPanel titleButtonsStackPanel = new WrapPanel() { Margin = new Thickness(0, 0, 0, 5) };
            // The buttons have to be created here, before they are added to the panel below.
            InitTitleBarButtons();
            titleButtonsStackPanel.Children.Add(minimizeButton);
            titleButtonsStackPanel.Children.Add(maximizeButton);
            titleButtonsStackPanel.Children.Add(closeButton);
            Grid.SetColumn(titleButtonsStackPanel, 1);
            Grid.SetRow(titleButtonsStackPanel, 0);
            titleBarGrid.Children.Add(titleButtonsStackPanel);
        }

        private void InitTitleBarTextBlock()
        {
            // The label is the visible title bar. Its brushes and text are copied once here, and
            // later changes arrive through TitleBarColorsChanged and TitleChanged. The fixed
            // height of 25 sets the Auto height of row 0, unless the button panel is taller.
            titleBar = new Label
            {
                Name = "PART_TitleBar",
                Padding = new Thickness(5),
                FontWeight = FontWeights.Bold,
                Background = TitleBarBackground,
                Foreground = TitleBarForeground,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Top,
                Content = Title,
                Height = 25
            };
            // Hooks the same drag and restore-from-maximized behaviour that AttachToVisualTree
            // gives a templated title bar.
            titleBar.MouseDown += TitleBarMouseDown;
            titleBar.MouseMove += TitleBarMouseMove;
            Grid.SetColumn(titleBar, 0);
            Grid.SetRow(titleBar, 0);
            titleBarGrid.Children.Add(titleBar);
        }

        private void InitTitleBarButtons()
        {
            // Each button starts with the cached visibility and the window's current brushes.
            minimizeButton = new TitleBarButton() { Name = "PART_Minimize", Visibility = minimizeButtonVisibility };
            ChangeTitleBarButtonColors(this, minimizeButton);
            maximizeButton = new TitleBarButton() { Name = "PART_Maximize", Visibility = maximizeButtonVisibility };
            ChangeTitleBarButtonColors(this, maximizeButton);
            closeButton = new TitleBarButton() { Name = "PART_Close", Visibility = closeButtonVisibility };
            ChangeTitleBarButtonColors(this, closeButton);

            closeButton.Template = (ControlTemplate)windowResources["CloseButton"];
            // Maximized maps to the MaximizeButton template and any other state to RestoreButton,
            // the same mapping ChangeMaximizeButtonTemplate applies on later state changes.
            if (this.WindowState == WindowState.Maximized)
            {
                maximizeButton.Template = (ControlTemplate)windowResources["MaximizeButton"];
            }
            else
            {
                maximizeButton.Template = (ControlTemplate)windowResources["RestoreButton"];
            }
            minimizeButton.Template = (ControlTemplate)windowResources["MinimizeButton"];

            // Code-built buttons get their click handlers here, because GetTemplateChild does not
            // find them.
            closeButton.Click += CloseButtonClick;
            maximizeButton.Click += MaximizeButtonClick;
            minimizeButton.Click += MinimizeButtonClick;
        }

        /// <summary>
        /// Cria o frame de pontos invisíveis que realizam o redimensionamento da janela.
        /// </summary>
        private void InitFrameGrid()
        {
            // A 3x3 grid with one-pixel outer rows and columns and a star-sized centre. For
            // example, over an 800x600 area the top strip is 800x1 split into 1+798+1 pixel cells,
            // and the centre cell is 798x598.
            frameGrid = new Grid();
            frameGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Pixel) });
            frameGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            frameGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Pixel) });
            frameGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Pixel) });
            frameGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            frameGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Pixel) });
            AddRectanglesToFrameGrid();
            InitRectanglesEvents();
            // Spanning both rows and both columns makes the frame cover the whole window area,
            // title bar included.
            Grid.SetColumnSpan(frameGrid, 2);
            Grid.SetRowSpan(frameGrid, 2);
            titleBarGrid.Children.Add(frameGrid);
        }

        /// <summary>
        /// All eight rectangles share the same three handlers; WindowResizing tells them apart by
        /// comparing the sender with each field.
        /// </summary>
        private void InitRectanglesEvents()
        {
            rectTopLeft.MouseLeftButtonDown += WindowBeginResize;
            rectTopLeft.MouseLeftButtonUp += WindowEndResize;
            rectTopLeft.MouseMove += WindowResizing;

            rectTop.MouseLeftButtonDown += WindowBeginResize;
            rectTop.MouseLeftButtonUp += WindowEndResize;
            rectTop.MouseMove += WindowResizing;

            rectTopRight.MouseLeftButtonDown += WindowBeginResize;
            rectTopRight.MouseLeftButtonUp += WindowEndResize;
            rectTopRight.MouseMove += WindowResizing;

            rectLeft.MouseLeftButtonDown += WindowBeginResize;
            rectLeft.MouseLeftButtonUp += WindowEndResize;
            rectLeft.MouseMove += WindowResizing;

            rectRight.MouseLeftButtonDown += WindowBeginResize;
            rectRight.MouseLeftButtonUp += WindowEndResize;
            rectRight.MouseMove += WindowResizing;

            rectBottomLeft.MouseLeftButtonDown += WindowBeginResize;
            rectBottomLeft.MouseLeftButtonUp += WindowEndResize;
            rectBottomLeft.MouseMove += WindowResizing;

            rectBottom.MouseLeftButtonDown += WindowBeginResize;
            rectBottom.MouseLeftButtonUp += WindowEndResize;
            rectBottom.MouseMove += WindowResizing;

            rectBottomRight.MouseLeftButtonDown += WindowBeginResize;
            rectBottomRight.MouseLeftButtonUp += WindowEndResize;
            rectBottomRight.MouseMove += WindowResizing;
        }

        /// <summary>
        /// Acts only in Normal state and only while resizing is set. Because WindowBeginResize
        /// captured the mouse, moves keep arriving here even after the pointer leaves the one-pixel
        /// strip. Right and bottom edges take the pointer position relative to the window as the
        /// new size. Left and top edges go through SetNewLeft and SetNewTop, which move and resize
        /// the window at the same time.
        /// </summary>
        protected virtual void WindowResizing(object sender, MouseEventArgs e)
        {
            if (WindowState != WindowState.Normal) return;
            Rectangle rectangle = (Rectangle)sender;
            if (resizing)
            {
                if (rectangle.Equals(rectTopLeft))
                {
                    SetNewTop(rectangle, e.GetPosition(rectangle));
                    SetNewLeft(rectangle, e.GetPosition(rectangle));
                }
                else if (rectangle.Equals(rectTop))
                {
                    SetNewTop(rectangle, e.GetPosition(rectangle));
                }
                else if (rectangle.Equals(rectTopRight))
                {
                    SetNewTop(rectangle, e.GetPosition(rectangle));
                    // Top-right combines a native top move with a plain width change taken from
                    // the pointer's X inside the window.
                    SetNewWidth(e.GetPosition(this));
                }
                else if (rectangle.Equals(rectLeft))
                {
                    SetNewLeft(rectangle, e.GetPosition(rectangle));
                }
                else if (rectangle.Equals(rectRight))
                {
                    // Example: dragging the right edge until the pointer is at X = 900 inside the
                    // window sets Width to 900, provided MinWidth < 900 <= MaxWidth.
                    SetNewWidth(e.GetPosition(this));
                }
                else if (rectangle.Equals(rectBottomLeft))
                {
                    SetNewHeight(e.GetPosition(this));
                    SetNewLeft(rectangle, e.GetPosition(rectangle));
                }
                else if (rectangle.Equals(rectBottom))
                {
                    SetNewHeight(e.GetPosition(this));
                }
                else if (rectangle.Equals(rectBottomRight))
                {
                    SetNewHeight(e.GetPosition(this));
                    SetNewWidth(e.GetPosition(this));
                }
            }
        }

        /// <summary>
        /// The lower bound is strict, so a width exactly equal to MinWidth is rejected. With the
        /// default MaxWidth of infinity, there is no upper limit.
        /// </summary>
        private void SetNewWidth(System.Windows.Point point)
        {
            double newWidth = point.X;
            if (newWidth > this.MinWidth && newWidth <= MaxWidth)
            {
                this.Width = newWidth;
            }
        }

        /// <summary>
        /// Same rule as SetNewWidth applied to height: strictly above MinHeight, at most MaxHeight.
        /// </summary>
        private void SetNewHeight(System.Windows.Point point)
        {
            var newHeight = point.Y;
            if (newHeight > MinHeight && newHeight <= MaxHeight)
            {
                Height = newHeight;
            }
        }

        /// <summary>
        /// Takes the pointer's screen X as the new left edge. If DpiHelper.ScaleX returns 0, the
        /// scale falls back to 1 so the division cannot be by zero. When the computed width is
        /// within the limits, one SetWindowPos call moves the left edge and resizes together,
        /// keeping the current top and height run through DpiHelper.
        /// </summary>
        private void SetNewLeft(Rectangle rectangle, System.Windows.Point point)
        {
            double windowDeltaX = rectangle.PointToScreen(point).X;
            var scale = DpiHelper.ScaleX(windowDeltaX) != 0 ? DpiHelper.ScaleX(windowDeltaX) : 1;
            double newWidth = Width + (Left - (windowDeltaX / scale) * windowDeltaX);
            if (newWidth > this.MinWidth && newWidth <= MaxWidth)
            {
                IntPtr hwnd = new WindowInteropHelper(this).Handle;
                // A zero insert-after handle with SWP_SHOWWINDOW places the window at the top of
                // the z-order and keeps it shown while it moves.
                User32.SetWindowPos(hwnd, IntPtr.Zero, (int)windowDeltaX, (int)DpiHelper.ScaleY(this.Top), (int)DpiHelper.ScaleX(newWidth), (int)DpiHelper.ScaleY(this.Height), Structures.WindowSizeAndPositions.SWP_SHOWWINDOW);
            }
        }

        /// <summary>
        /// Mirror of SetNewLeft for the vertical axis: the pointer's screen Y becomes the new top,
        /// and left and width are kept while the height is recomputed.
        /// </summary>
        private void SetNewTop(Rectangle rectangle, System.Windows.Point point)
        {
            double windowDeltaY = rectangle.PointToScreen(point).Y;
            double scale = DpiHelper.ScaleY(windowDeltaY) != 0 ? DpiHelper.ScaleY(windowDeltaY) : 1;
            double newHeight = Height + (Top - (windowDeltaY / scale) * windowDeltaY);
            if (newHeight > this.MinHeight && newHeight <= MaxHeight)
            {
                IntPtr hwnd = new WindowInteropHelper(this).Handle;
                User32.SetWindowPos(hwnd, IntPtr.Zero, (int)DpiHelper.ScaleX(this.Left), (int)windowDeltaY, (int)DpiHelper.ScaleX(this.Width), (int)DpiHelper.ScaleY(newHeight), Structures.WindowSizeAndPositions.SWP_SHOWWINDOW);
            }
        }
        /// <summary>
        /// Capture is taken even when Resizable is false; in that case resizing stays false, so
        /// WindowResizing ignores the moves until the release.
        /// </summary>
        protected virtual void WindowBeginResize(object sender, MouseButtonEventArgs e)
        {
            Rectangle rectangle = (Rectangle)sender;
            rectangle.CaptureMouse();
            resizing = Resizable;
        }
        /// <summary>
        /// Clears the flag before releasing capture, so no further move is handled as a resize.
        /// </summary>
        protected virtual void WindowEndResize(object sender, MouseButtonEventArgs e)
        {
            resizing = false;
            Rectangle rectangle = (Rectangle)sender;
            rectangle.ReleaseMouseCapture();
        }

        /// <summary>
        /// Cursors are chosen from Resizable when the rectangles are built: diagonal cursors for
        /// the corners, vertical and horizontal ones for the edges, and Arrow for all of them when
        /// resizing is off.
        /// </summary>
        private void AddRectanglesToFrameGrid()
        {
            frameGrid.Children.Add(this.rectTopLeft =
                new Rectangle()
                {
                    Fill = Brushes.Transparent,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Cursor = Resizable ? Cursors.SizeNWSE : Cursors.Arrow,
                });
            Grid.SetColumn(rectTopLeft, 0);
            Grid.SetRow(rectTopLeft, 0);
            frameGrid.Children.Add(this.rectTop =
                new Rectangle()
                {
                    Fill = Brushes.Transparent,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Cursor = Resizable ? Cursors.SizeNS : Cursors.Arrow,
                });
            Grid.SetColumn(rectTop, 1);
            Grid.SetRow(rectTop, 0);
            frameGrid.Children.Add(this.rectTopRight =
                new Rectangle()
                {
                    Fill = Brushes.Transparent,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Cursor = Resizable ? Cursors.SizeNESW : Cursors.Arrow,
                });
            Grid.SetColumn(rectTopRight, 2);
            Grid.SetRow(rectTopRight, 0);
            frameGrid.Children.Add(this.rectLeft =
                new Rectangle()
                {
                    Fill = Brushes.Transparent,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Cursor = Resizable ? Cursors.SizeWE : Cursors.Arrow,
                });
            Grid.SetColumn(rectLeft, 0);
            Grid.SetRow(rectLeft, 1);
            frameGrid.Children.Add(this.rectRight =
                new Rectangle()
                {
                    Fill = Brushes.Transparent,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Cursor = Resizable ? Cursors.SizeWE : Cursors.Arrow,
                });
            Grid.SetColumn(rectRight, 2);
            Grid.SetRow(rectRight, 1);
            frameGrid.Children.Add(this.rectBottomLeft =
                new Rectangle()
                {
                    Fill = Brushes.Transparent,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Cursor = Resizable ? Cursors.SizeNESW : Cursors.Arrow,
                });
            Grid.SetColumn(rectBottomLeft, 0);
            Grid.SetRow(rectBottomLeft, 2);
            frameGrid.Children.Add(this.rectBottom =
                new Rectangle()
                {
                    Fill = Brushes.Transparent,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Cursor = Resizable ? Cursors.SizeNS : Cursors.Arrow,
                });
            Grid.SetColumn(rectBottom, 1);
            Grid.SetRow(rectBottom, 2);
            frameGrid.Children.Add(this.rectBottomRight =
                new Rectangle()
                {
                    Fill = Brushes.Transparent,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Cursor = Resizable ? Cursors.SizeNWSE : Cursors.Arrow,
                });
            Grid.SetColumn(rectBottomRight, 2);
            Grid.SetRow(rectBottomRight, 2);
        }

        /// <summary>
        /// Column 0 is star-sized for the title label and column 1 is Auto-sized for the button
        /// panel. Row 0 is Auto so it fits the title bar, and row 1 is star so the content takes
        /// the remaining height.
        /// </summary>
        private void InitTitleBarGrid()
        {
            titleBarGrid = new Grid();
            titleBarGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            titleBarGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
            titleBarGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            titleBarGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
        }

        /// <summary>
        /// DragMove is called only while the left button is down, because it requires that. It runs
        /// before the double-click check, and a double-click toggles between Normal and Maximized
        /// only while the maximize button is visible.
        /// </summary>
        protected void TitleBarMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
            if (e.ClickCount == 2 && Maximizable)
            {
                ChangeParentWindowState();
            }
        }

        /// <summary>
        /// Lets the user drag the window out of the maximized state. It acts only when the window
        /// is maximized, Resizable is true, the left button is held and neither the right nor the
        /// middle button is pressed.
        /// </summary>
        private void TitleBarMouseMove(object sender, MouseEventArgs e)
        {
            var undoTooltipResize = !this.Resizable;
            if (e.RightButton == MouseButtonState.Pressed || e.MiddleButton == MouseButtonState.Pressed || e.LeftButton != MouseButtonState.Pressed || this.WindowState != WindowState.Maximized)
            {
                undoTooltipResize = true;
            }

            if (!undoTooltipResize)
            {
                var xy = PointToScreen(Mouse.GetPosition(this));

                // Centres the restored width under the pointer and clamps it to the virtual
                // screen's right side. Example: pointer at screen X 1000 with a restore width of
                // 800 gives Left 600. At X 1800 on a 1920-wide virtual screen it gives 1400, and
                // because 1400 + 800 > 1920 it is clamped to 1120.
                double windowWidthRestore = RestoreBounds.Width;
                double newWindowX = xy.X - (windowWidthRestore) / 2;
                var bounds = System.Windows.SystemParameters.VirtualScreenWidth;
                if (newWindowX + windowWidthRestore > bounds)
                {
                    newWindowX = bounds - windowWidthRestore;
                }

                // If the pointer is within 5 pixels of the window's top, the window is placed at
                // -5. Otherwise Top is the pointer's screen Y minus its Y inside the window, so
                // the pointer keeps the same height in the restored window.
                var newWindowY = e.MouseDevice.GetPosition(this).Y;
                if (newWindowY < 5)
                {
                    newWindowY = -5;
                }
                else newWindowY = xy.Y - newWindowY;

                Top = newWindowY;
                Left = newWindowX;
                // The position is set before the state returns to Normal, and DragMove then
                // continues the drag from the restored window.
                this.WindowState = WindowState.Normal;
                DragMove();
            }
        }

        /// <summary>
        /// Attaches User32.WindowProc as a hook on the window's HwndSource, which becomes possible
        /// only once the native handle has been created.
        /// </summary>
        protected virtual void BreWindowSourceInitialized(object sender, EventArgs e)
        {
            IntPtr handle = (new WindowInteropHelper(this)).Handle;
            HwndSource.FromHwnd(handle).AddHook(new HwndSourceHook(User32.WindowProc));
        }

        /// <summary>
        /// Subscribed in InitWindow on this window itself, so sender is this window.
        /// </summary>
        protected virtual void BreWindowStateChanged(object sender, EventArgs e)
        {
            Window window = sender as Window;
            ChangeMaximizeButtonTemplate(window.WindowState);
        }

        /// <summary>
        /// Minimizes directly; restoring is left to the system.
        /// </summary>
        protected virtual void MinimizeButtonClick(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
        /// <summary>
        /// Same toggle as a double-click on the title bar.
        /// </summary>
        protected virtual void MaximizeButtonClick(object sender, RoutedEventArgs e)
        {
            ChangeParentWindowState();
        }
        protected virtual void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ChangeMaximizeButtonTemplate(WindowState state)
        {
            if (state == WindowState.Maximized)
            {
                maximizeButton.Template = (ControlTemplate)windowResources["MaximizeButton"];
            }
            else
            {
                maximizeButton.Template = (ControlTemplate)windowResources["RestoreButton"];
            }
        }

        /// <summary>
        /// Normal becomes Maximized; any other state, including Minimized, becomes Normal.
        /// </summary>
        private void ChangeParentWindowState()
        {
            WindowState = (WindowState == WindowState.Normal) ? WindowState.Maximized : WindowState.Normal;
        }
        
        /// <summary>
        /// Static so the dependency property callbacks can call it. It copies all four button
        /// brushes from the window to the given button.
        /// </summary>
        private static void ChangeTitleBarButtonColors(BreWindow breWindow, TitleBarButton titleBarButton)
        {
            titleBarButton.MouseOverColor = breWindow.TitleBarButtonMouseOverColor;
            titleBarButton.PressedColor = breWindow.TitleBarButtonPressedColor;
            titleBarButton.Background = breWindow.TitleBarButtonBackground;
            titleBarButton.Foreground = breWindow.TitleBarButtonForeground;
        }
        #endregion
    }
}

#pragma warning restore CS0618 // Type or member is obsolete
