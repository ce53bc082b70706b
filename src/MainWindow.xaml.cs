/*
 * Main window of a WPF tool that works either with a USB HID device or with a firmware simulation
 * standing in for it, and shows live telemetry from whichever is active. A 33 ms dispatcher timer
 * drives the window. In simulator mode each tick steps the simulated cabinet from the on-screen
 * rig controls and passes the result to a key injector. Otherwise each tick connects to and polls
 * the HID client. Either way, the tick then redraws axes, switches, lamps and calibration readouts
 * from one shared telemetry state object. Most settings, calibration, output and bridge actions
 * send the same numbered host command to both the HID client and the simulation, so the two stay
 * in step. That shared state is written by polls, simulation steps, bridge events and manual
 * output changes alike.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;
using DynamoStudio.Protocol;
using DynamoStudio.Services;
using System.Text.Json;
using Rectangle = System.Windows.Shapes.Rectangle;
using Line = System.Windows.Shapes.Line;

namespace DynamoStudio;

public partial class MainWindow : Window
{
    /// <summary>
    /// The HID client, the bridge and the injector are disposed in OnClosed. The HIL simulation and
    /// the telemetry state live for the whole life of the window.
    /// </summary>
    private readonly DynamoHidClient _hid = new();
    private readonly EmulatorOutputBridge _bridge = new();
    private readonly FirmwareHilBridge _hil = new();
    private readonly WindowsEmulatorInputInjector _injector = new();
    /// <summary>
    /// A single state object that PollTimer_Tick fills (through the HID poll or the simulation
    /// step) and that RenderTelemetry reads. Output handlers also write lamp, shaker and FFB values
    /// into it directly.
    /// </summary>
    private readonly DynamoTelemetryState _state = new();

    /// <summary>
    /// This stopwatch and _measuredHz form a one-second window for measuring the real timer rate.
    /// The rate is shown in the connection banner only.
    /// </summary>
    private readonly System.Diagnostics.Stopwatch _fpsWatch = System.Diagnostics.Stopwatch.StartNew();
    private double _measuredHz = 30.0;
    
    // Tracked HIL H-Gate shifter state (0=Neutral, 1=Gear1 ... 4=Gear4)
    private int _hilHGateGear = 1;

    /// <summary>
    /// Holds one row per analog channel, eight in total, created in the constructor.
    /// RenderTelemetry indexes it 0..7, so the count must stay at eight.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<AxisRowVm> AxisRows { get; }
        = new System.Collections.ObjectModel.ObservableCollection<AxisRowVm>();

    /// <summary>
    /// Cell i shows bit i of the 32-bit HID button word. Cell i is drawn with SwitchLabels[i].
    /// </summary>
    private readonly Border[] _btnCells = new Border[32];
    /// <summary>
    /// Checkbox i maps to bit i of the output mask that PushManualOutputs builds.
    /// </summary>
    private readonly CheckBox[] _outChecks = new CheckBox[10];

    // Local UI storage for ADC Min/Mid/Max
    private readonly ushort[] _calMin = { 80, 80, 350, 350, 350, 350, 350, 350 };
    /// <summary>
    /// These defaults match the ones BtnResetDefaults_Click restores. Min/Mid/Max only change
    /// through capture, auto-track, import or reset, and reach the device only when applied or
    /// imported.
    /// </summary>
    private readonly ushort[] _calMid = { 2048, 2048, 2048, 2048, 2048, 2048, 2048, 2048 };
    private readonly ushort[] _calMax = { 3745, 3745, 3745, 3745, 3745, 3745, 3745, 3745 };
    /// <summary>
    /// Holds the curve index last chosen per axis. LstCalAxis_SelectionChanged reads it back into
    /// the curve dropdown.
    /// </summary>
    private readonly byte[] _calCurve = new byte[8]; // Curve mode per axis (0..3)

    /// <summary>
    /// Entry 0 is auto-detect. Entry n maps to profile byte n-1 in CmbProfile_SelectionChanged, and
    /// auto-detect is sent as 255.
    /// </summary>
    private static readonly string[] ProfileNames = {
        "Auto-Detect (Hardware ADAPTER_ID / JVS)",
        "0: OutRun & Turbo OutRun (Wheel + Pedals + Hi/Lo + Shaker)",
        "1: Sega X-Board — After Burner / Thunder Blade / Super Monaco",
        "2: Sega Y-Board — Power Drift / Galaxy Force II / G-LOC",
        "3: Sega Space Harrier (Analog Stick X/Y + Triggers)",
        "4: Sega Hang-On & Super Hang-On (Bike Lean + Throttle + Brake)",
        "5: Sega Enduro Racer (Handlebar X + Wheelie Y + Throttle)",
        "6: Sega System 16 / 18 / 24 (2P Arcade Joysticks)",
        "7: Native JAMMA + Capcom CPS1/CPS2 6-Button + Tekken + System 32",
        "8: Sega Virtua Racing & Model 1 (CN1 Shift + 4-Spd + VR1-4 + Clutch)",
        "9: Sega Daytona USA & Model 2/3 (OEM 3-Sw H-Gate + VR1-4 + Leader + 8B FFB)",
        "10: Sega JVS RS-485 Master (NAOMI / OutRun 2 / Crazy Taxi / Initial D)",
        "11: Sega X-Board Racing — Super Monaco GP / Thunder Blade",
        "12: Namco System 21/22 & Time Crisis 24V Recoil (Adapter 09 • 0x5)",
        "13: Atari / Midway SF Rush, Cruis'n & Hard Drivin' (Adapter 10 • 0x2)",
        "14: Taito Chase H.Q. / S.C.I. & Konami GTI Club (Adapter 11 • 0x1)",
        "15: Lightgun 24V Recoil, Positional Gun & Optical Spinner (Adapter 12 • 0x4)",
        "16: 4-Player Konami/Midway Brawler & Virtual-On Twin-Stick (Adapter 13 • 0x0)",
        "17: Nintendo VS. UniSystem, Donkey Kong & Sanyo 20EZ RGB-Inverter (Adapter 14 • 0x8+ADC7)"
    };

    /// <summary>
    /// The order matches the channel index used by the state's RawAdc and HidAxes arrays.
    /// </summary>
    private static readonly string[] AxisNames = {
        "CH0: Gas / Throttle (A0)", "CH1: Brake / Roll X (A1)", "CH2: Steering Wheel (A2)", "CH3: Pitch / Handbrake (A3)",
        "CH4: Expansion P2 X", "CH5: Expansion P2 Y", "CH6: Expansion Aux 6", "CH7: Expansion Aux 7"
    };

    /// <summary>
    /// Entry i labels bit i of the HID button word. RenderTelemetry also reads bits 18 and 19 on
    /// their own for the paddle cells.
    /// </summary>
    private static readonly string[] SwitchLabels = {
        "0: COIN 1", "1: START", "2: SERVICE", "3: TEST", "4: TURBO/FIRE1", "5: GEAR/FIRE2", "6: CTRL/VIEW", "7: EXT SW",
        "8: SW1/UP/G1", "9: SW2/DN/G2", "10: SW3/LT/G3", "11: SW4/RT/G4", "12: NEUT/EXP4", "13: V.R.1 RED",
        "14: V.R.2 BLUE", "15: V.R.3 YEL", "16: V.R.4 GRN", "17: COIN 2", "18: PADDLE UP+", "19: PADDLE DN-",
        "20: P2 UP", "21: P2 DOWN", "22: P2 LEFT", "23: P2 RIGHT", "24: P2 BTN1", "25: P2 BTN2", "26: P2 BTN3", "27: P2 BTN4", "28: P2 BTN5", "29: P2 BTN6",
        "30: USB B31", "31: USB B32"
    };

    /// <summary>
    /// Entry i labels output bit i. RenderTelemetry's lamp badges read bit 0 and bits 4..8 of the
    /// same mask.
    /// </summary>
    private static readonly string[] OutputLabels = {
        "DOUT 1: Start Button Lamp (1A)", "DOUT 2: Coin Meter 1 / Turbo Lamp (1A)", "DOUT 3: Coin Meter 2 / Warning Lamp 3",
        "DOUT 4: OutRun Shaker / VR Motor", "DOUT 5: V.R. 1 Lamp (Red)", "DOUT 6: V.R. 2 Lamp (Blue)", "DOUT 7: V.R. 3 Lamp (Yellow)",
        "DOUT 8: V.R. 4 Lamp (Green MOSFET)", "DOUT 9: Race Leader / Winner (MOSFET)", "DOUT 10: VR 838-9081 Clutch (MOSFET)"
    };

    /// <summary>
    /// Builds the dynamic parts of the UI, wires the bridge and momentary-switch handlers, starts
    /// the poll timer, then applies command-line options. Options that touch controls set in XAML
    /// are deferred to the Loaded event.
    /// </summary>
    public MainWindow()
    {
        InitializeComponent();
        // Filling the combo and checkboxes would otherwise fire handlers that send profile and
        // output commands. Handlers that check this flag return early until it is cleared below.
        _suppressUiEvents = true;
        
        // Populate profiles
        foreach (var p in ProfileNames) CmbProfile.Items.Add(p);
        // Index 0 is auto-detect. With suppression on, this selection sends nothing.
        CmbProfile.SelectedIndex = 0;
        
        for (int a = 0; a < 8; a++) { AxisRows.Add(new AxisRowVm { Name = AxisNames[a] }); LstCalAxis.Items.Add(AxisNames[a]); }
        AxisListControl.ItemsSource = AxisRows;
        // Selects CH2 as the calibration axis at start. This runs LstCalAxis_SelectionChanged,
        // which fills the min/mid/max boxes for that axis.
        LstCalAxis.SelectedIndex = 2;

        for (int b = 0; b < 32; b++)
        {
            // The label comes from SwitchLabels. The cell background is repainted on every render
            // to show that bit's pressed state.
            var label = new TextBlock { Text = SwitchLabels[b], FontSize = 10, Foreground = System.Windows.Media.Brushes.White, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center };
            var cell = new Border { Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(24, 34, 50)), BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(42, 58, 84)), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(4), Child = label, Margin = new Thickness(2) };
            _btnCells[b] = cell;
            ButtonMatrixGrid.Children.Add(cell);
        }

        for (int c = 0; c < 10; c++)
        {
            // Both Checked and Unchecked go to the same handler. PushManualOutputs rebuilds the
            // whole mask from all ten boxes each time, so it does not matter which box changed.
            var cb = new CheckBox { Content = OutputLabels[c], Foreground = System.Windows.Media.Brushes.White, Margin = new Thickness(4) };
            cb.Checked += OutputToggle_Changed;
            cb.Unchecked += OutputToggle_Changed;
            _outChecks[c] = cb;
            OutputTogglesGrid.Children.Add(cb);
        }
        
        // From here on, UI changes send commands again.
        _suppressUiEvents = false;

        // Wire up real-time hardware bridge to push actual game lamps/clutch/motor to DYNAMO Core hardware
        _bridge.OnTelemetryEvent += (lamps, shaker, ffb, msg) =>
        {
            // Instantly send the captured game lamps to the Studio USB-HID OutputBuffer map
            _hid.SendCommandAndPoll(2, 0, lamps, 0, 0, shaker, ffb, 0, null);
            
            // The HID send runs in the raising context, and only the UI work is queued.
            // BeginInvoke puts it on the window's dispatcher, so controls are touched on their own
            // thread whichever thread raises the event.
            Dispatcher.BeginInvoke(() =>
            {
                // Simulation Parity: If Virtual Rig is active, feed captured game lamps directly back to Firmware FFB/Shaker/Clutch logic!
                if (ChkSimMode.IsChecked == true)
                {
                    // Bridge outputs reach the simulation only while simulator mode is checked.
                    // The HID client gets them regardless.
                    _hil.SendHostCommand(2, 0, lamps, 0, 0, shaker, ffb, 0);
                }
                
                // Newest entries go first, and the loop below trims the list from the end so that
                // at most 120 remain.
                LstBridgeLog.Items.Insert(0, $"[{DateTime.Now:HH:mm:ss.fff}] {msg}");
                while (LstBridgeLog.Items.Count > 120) LstBridgeLog.Items.RemoveAt(LstBridgeLog.Items.Count - 1);
                // Copying the bridge outputs into the shared state lets the next RenderTelemetry
                // light the lamp badges from them.
                TxtBridgeStatus.Text = _bridge.StatusText;
                _state.ActiveOutputs = lamps;
                _state.ShakerPwm = shaker;
                _state.FfbCmd = ffb;
            });
        };

        // SNK NeoGeo MVS → captured COIN/P1-P2 inputs
        _bridge.OnNeoGeoMvsEvent += (slot, p1c, p2c, msg) =>
        {
            // Forward captured NeoGeo inputs to the USB-HID device (command 13)
            _hid.SendCommandAndPoll(13, slot, 0xFFFF, 0, 0, p1c, p2c, 0, null);
            
            // Same dispatching pattern as the telemetry event: HID forward first, then UI and
            // simulation work on the dispatcher.
            Dispatcher.BeginInvoke(() =>
            {
                if (ChkSimMode.IsChecked == true)
                {
                    // 0xFFFF is passed in the same position as the output mask in the command-2
                    // calls.
                    _hil.SendHostCommand(13, slot, 0xFFFF, 0, 0, p1c, p2c, 0);
                }
                
                // The D2 format zero-pads the two counters, so a value of 3 prints as "03".
                LstBridgeLog.Items.Insert(0, $"[{DateTime.Now:HH:mm:ss.fff}] [MVS] {msg} -> Slot:{slot} P1:{p1c:D2} P2:{p2c:D2}");
                while (LstBridgeLog.Items.Count > 120) LstBridgeLog.Items.RemoveAt(LstBridgeLog.Items.Count - 1);
                TxtBridgeStatus.Text = _bridge.StatusText;
            });
        };

        // Wire up momentary pushbuttons for Hardware Accurate Simulation
        BindMomentarySwitch(BtnHilCoin1, v => _mCoin1 = v);
        // Each lambda writes one of the _m fields. UpdateSimulatedState reads those fields on
        // every simulator tick.
        BindMomentarySwitch(BtnHilCoin2, v => _mCoin2 = v);
        BindMomentarySwitch(BtnHilStart, v => _mStart = v);
        BindMomentarySwitch(BtnHilSvc, v => _mSvc = v);
        BindMomentarySwitch(BtnHilTest, v => _mTest = v);
        BindMomentarySwitch(BtnHilFire1, v => _mFire1 = v);
        BindMomentarySwitch(BtnHilFire2, v => _mFire2 = v);
        BindMomentarySwitch(BtnHilView, v => _mView = v);
        BindMomentarySwitch(BtnHilPadUp, v => _mPadUp = v);
        BindMomentarySwitch(BtnHilPadDn, v => _mPadDn = v);
        BindMomentarySwitch(BtnHilVr1, v => _mVr1 = v);
        BindMomentarySwitch(BtnHilVr2, v => _mVr2 = v);
        BindMomentarySwitch(BtnHilVr3, v => _mVr3 = v);
        BindMomentarySwitch(BtnHilVr4, v => _mVr4 = v);
        BindMomentarySwitch(BtnHilUp, v => _mUp = v);
        BindMomentarySwitch(BtnHilDn, v => _mDn = v);
        BindMomentarySwitch(BtnHilLt, v => _mLt = v);
        BindMomentarySwitch(BtnHilRt, v => _mRt = v);

        // 33 ms gives roughly 30 ticks per second. PollTimer_Tick measures the actual rate in
        // _measuredHz.
        _pollTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(33) }; // ~30 Hz UI sync
        _pollTimer.Tick += PollTimer_Tick;
        _pollTimer.Start();

        // --tray / --minimized, read by App.OnStartup before this window exists.
        if (App.StartMinimizedTray)
        {
            // Minimised and hidden from the taskbar, the window keeps running its timer and
            // bridge.
            WindowState = WindowState.Minimized;
            ShowInTaskbar = false;
        }

        // Command line options: --width N, --hil, --hil-board N, --tab N,
        // --screenshot <file> (saves a PNG of the rendered window after it opens).
        var args = Environment.GetCommandLineArgs();
        // Every handler added below reads reqTab when Loaded fires, after the whole argument loop
        // has finished. So --tab takes effect even if it comes after --screenshot.
        int? reqTab = null;
        // Each option that takes a value checks i + 1 < args.Length first. A trailing option with
        // no value is therefore ignored. The value is not skipped, so it is also checked as an
        // option on the next pass.
        for (int i = 0; i < args.Length; i++)
        {
            // The width is kept between the window's MinWidth and 2560. A non-numeric value leaves
            // the width unchanged.
            if (string.Equals(args[i], "--width", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length && int.TryParse(args[i + 1], out int wv))
                Width = Math.Clamp(wv, (int)MinWidth, 2560);
            if (string.Equals(args[i], "--hil", StringComparison.OrdinalIgnoreCase))
            {
                // The rig defaults are set on Loaded. Checking ChkSimMode there also shows the
                // simulator panel and selects the HIL rig tab.
                Loaded += (_, _) =>
                {
                    ChkSimMode.IsChecked = true;
                    HilWheelSlider.Value = 38.0;
                    HilGasSlider.Value = 76.0;
                };
            }
            if (string.Equals(args[i], "--hil-board", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length && int.TryParse(args[i + 1], out int hbv))
            {
                // The board index is clamped to 0..17. It is also checked against the combo's real
                // item count, since that combo is filled elsewhere.
                int safeHb = Math.Clamp(hbv, 0, 17);
                Loaded += (_, _) => { if (CmbHilBoard != null && safeHb < CmbHilBoard.Items.Count) CmbHilBoard.SelectedIndex = safeHb; };
            }
            if (string.Equals(args[i], "--tab", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length && int.TryParse(args[i + 1], out int tv))
                reqTab = Math.Clamp(tv, 0, 3);
            if (string.Equals(args[i], "--screenshot", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
            {
                string snapPath = args[i + 1];
                // Renders the window into a PNG and closes the window once the file is written.
                // This lets a scripted run produce one image and exit.
                Loaded += async (_, _) =>
                {
                    if (reqTab.HasValue && MainTabs != null) MainTabs.SelectedIndex = reqTab.Value;
                    // The short delay and UpdateLayout give the selected tab time to lay out and
                    // render before its size is measured.
                    await System.Threading.Tasks.Task.Delay(350);
                    UpdateLayout();
                    var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(this);
                    // Prefer the content's actual size over the window size
                    double cw = (Content as FrameworkElement is { } fe && fe.ActualWidth > 100) ? fe.ActualWidth : ActualWidth;
                    double ch = (Content as FrameworkElement is { } fe2 && fe2.ActualHeight > 100) ? fe2.ActualHeight : ActualHeight;
                    // The image is the content plus a 16 px margin on each side, scaled to device
                    // pixels and never below 800×600. For example, 1200×800 content at 150% DPI
                    // gives (1232×1.5)×(832×1.5) = 1848×1248.
                    int pxW = Math.Max(800, (int)Math.Round((cw + 32) * dpi.DpiScaleX));
                    int pxH = Math.Max(600, (int)Math.Round((ch + 32) * dpi.DpiScaleY));
                    var dv = new System.Windows.Media.DrawingVisual();
                    using (var dc = dv.RenderOpen())
                    {
                        // The window background fills the whole image first. The content is then
                        // painted through a VisualBrush at offset 16, which leaves the margin in
                        // background colour.
                        dc.DrawRectangle(Background, null, new Rect(0, 0, cw + 32, ch + 32));
                        dc.DrawRectangle(new System.Windows.Media.VisualBrush(Content as System.Windows.Media.Visual), null, new Rect(16, 16, cw, ch));
                    }
                    var rtb = new System.Windows.Media.Imaging.RenderTargetBitmap(pxW, pxH, dpi.PixelsPerInchX, dpi.PixelsPerInchY, System.Windows.Media.PixelFormats.Pbgra32);
                    rtb.Render(dv);
                    // Creates any missing folders on the output path before the file is opened.
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(snapPath))!);
                    var enc = new System.Windows.Media.Imaging.PngBitmapEncoder();
                    enc.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(rtb));
                    // Close runs inside the using block, right after Save.
                    using (var fs = System.IO.File.Create(snapPath)) { enc.Save(fs); Close(); }
                };
            }
        }
    }

    /// <summary>
    /// Stopped first in OnClosed, so no tick runs against disposed services.
    /// </summary>
    private readonly System.Windows.Threading.DispatcherTimer _pollTimer;
    private int _pollFrames;
    /// <summary>
    /// When true, the selection, output and curve handlers return without sending anything. It is
    /// set around programmatic control changes.
    /// </summary>
    private bool _suppressUiEvents;
    // Last requested layout mode (true = Modern PC Sim Wheel)
    private bool _simModernMode;

    /// <summary>
    /// Runs about 30 times a second. In simulator mode it steps the simulation and renders, and
    /// never touches USB. Otherwise it connects if needed, polls with command 1 into _state, and
    /// renders only when that poll returns true.
    /// </summary>
    private void PollTimer_Tick(object? sender, EventArgs e)
    {
        _pollFrames++;
        if (_fpsWatch.ElapsedMilliseconds >= 1000)
        {
            // Example: 30 ticks over 1005 ms gives 29.85 Hz, which the banner shows as "30".
            _measuredHz = (_pollFrames * 1000.0) / _fpsWatch.ElapsedMilliseconds;
            _pollFrames = 0;
            _fpsWatch.Restart();
        }

        // If Virtual Rig Simulator is enabled, do NOT poll USB or overwrite simulated telemetry!
        if (ChkSimMode.IsChecked == true)
        {
            // Stepping first and rendering second means the screen shows this tick's simulated
            // values.
            UpdateSimulatedState();
            RenderTelemetry();
            return;
        }

        // When disconnected, a reconnect is attempted on every tick. On failure the banner turns
        // amber and nothing is rendered, so the last drawn values stay on screen.
        if (!_hid.IsConnected && !_hid.TryConnect())
        {
            TxtConnStatus.Text = "WAITING FOR DYNAMO USB (OR ENABLE SIMULATOR)";
            ConnBadge.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(68, 42, 22));
            TxtConnStatus.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 179, 0));
            return;
        }

        // Command 1 with zeros plus the state object is the poll. A false result skips the banner
        // update and the render for this tick.
        if (_hid.SendCommandAndPoll(1, 0, 0, 0, 0, 0, 0, 0, _state))
        {
            TxtConnStatus.Text = $"CONNECTED: DYNAMO v3.4 ({_measuredHz:0} fps UI / 1000 Hz HID)";
            ConnBadge.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(22, 66, 44));
            TxtConnStatus.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 230, 118));
            RenderTelemetry();
        }
    }

    /// <summary>
    /// Gathers the rig and simulator-panel controls into normalised values and switch flags, and
    /// runs one simulation step that writes into _state. It then updates the key injector and the
    /// HIL status texts.
    /// </summary>
    private void UpdateSimulatedState()
    {
        // The spring works only while the left mouse button is up, so a wheel being dragged is not
        // pulled back.
        if (ChkWheelSpring.IsChecked == true && System.Windows.Input.Mouse.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
        {
            if (Math.Abs(HilWheelSlider.Value) > 0.5)
            {
                // Each tick keeps 78% of the deflection and snaps to zero below 1.2. From 100 this
                // takes about 18 ticks, roughly 0.6 s at 33 ms per tick.
                HilWheelSlider.Value *= 0.78;
                if (Math.Abs(HilWheelSlider.Value) < 1.2) HilWheelSlider.Value = 0.0;
            }
        }

        // SelectedIndex is -1 when nothing is selected. The clamp turns that into board 0.
        int board = Math.Clamp(CmbHilBoard.SelectedIndex, 0, 17);
        // Boards 1 and 3 take steering from the yoke / nub X axis
        bool isVrNubPrimary = board == 1 || board == 3;
        // The slider runs -100..100, so steering arrives as -1..1. The yoke X value is already in
        // that range.
        double sliderSteering = isVrNubPrimary ? _hilYokeX : HilWheelSlider.Value / 100.0;
        double physicalForce = _hilYokeY;
        double sliderGas = HilGasSlider.Value / 100.0;
        double sliderBrake = HilBrakeSlider.Value / 100.0;

        // Simulator panel ADC sliders override the rig controls while those are at rest
        if (Math.Abs(SimWheel.Value - 2048.0) > 25 && Math.Abs(HilWheelSlider.Value) < 1.0)
        {
            // Applies only outside a ±25 band around 2048 and while the rig wheel is near centre.
            // For example, 3000 gives 952/1697 ≈ 0.561, and 3745 gives 1.0.
            sliderSteering = (SimWheel.Value - 2048.0) / 1697.0; // 2048 / 1697 ≈ 1.206 (slight overdrive for arcade liveliness)
        }
        if (SimGas.Value > 95 && HilGasSlider.Value < 1.0)
        {
            // Applies only above 95 and while the rig gas slider is near zero. For example, 3745
            // gives (3745-80)/3665 = 1.0, and 96 gives about 0.004.
            sliderGas = (SimGas.Value - 80) / 3665.0; // Datasheet min 80 / max 3745
        }
        if (SimBrake.Value > 95 && HilBrakeSlider.Value < 1.0)
        {
            sliderBrake = (SimBrake.Value - 80) / 3665.0;
        }

        // Every switch input is the mouse-held momentary flag OR'd with the matching
        // simulator-panel toggle where one exists. So either control can hold a switch on.
        _hil.StepVirtualCabinet(
            board, 
            sliderSteering, physicalForce, sliderGas, sliderBrake,
            ChkCutGas.IsChecked == true, ChkCutBrake.IsChecked == true, ChkCutWheel.IsChecked == true,
            _mCoin1 || SimCoinBtn.IsChecked == true, _mCoin2, _mStart || SimStartBtn.IsChecked == true, _mSvc, _mTest,
            _mFire1, _mFire2, _mView, TglHilHiLo.IsChecked == true,
            _hilHGateGear, _mPadUp || SimPadUp.IsChecked == true, _mPadDn || SimPadDn.IsChecked == true,
            _mVr1 || SimVr1.IsChecked == true, _mVr2 || SimVr2.IsChecked == true, _mVr3 || SimVr3.IsChecked == true, _mVr4 || SimVr4.IsChecked == true,
            _mUp, _mDn, _mLt, _mRt,
            board == 10, 33, _state);

        // The injector reads the state the simulation step just wrote. Keys therefore follow the
        // simulated firmware outputs, not the raw UI controls.
        _injector.UpdateFromFirmwareState(_state);

        TxtHilPinTrace.Text = _hil.ActivePinTraceSummary;
        TxtHilSiliconStats.Text = $"REAL C++ RP2040 FW ACTIVE  |  SPI Cycles: {_hil.LastSpiTransactions:N0}  |  SPI Contention Errors: {_hil.LastSpiContentionErrors}  |  1kHz HID Frames: {_hil.LastJoyReportsSent:N0}  |  {_injector.ActiveKeysSummary}";
        TxtConnStatus.Text = "HIL C++ FW ACTIVE (1000 Hz)";
        ConnBadge.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(18, 62, 78));
        TxtConnStatus.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 229, 255));
    }

    /// <summary>
    /// Redraws every telemetry view from _state alone. It makes no device calls and changes no
    /// state except the auto-tracked calibration bounds.
    /// </summary>
    private void RenderTelemetry()
    {
        string pwrState = _state.Cabinet5VPresent ? "ON (+5V/+12V Dual-Clamp Active)" : "OFF (USB-C Powered)";
        TxtHwSummary.Text = $"Adapter Auto-ID: 0x{_state.HwAdapterId:X}  |  Active Profile: #{_state.ActiveProfile}  |  Cabinet Power: {pwrState}  |  FFB: 0x{_state.FfbCmd:X2}  |  JVS: {_state.JvsTag}";

        TxtLayoutMode.Text = _state.ModernSimMode
            ? "MODERN PC SIM WHEEL"
            : "ARCADE DIRECTINPUT";
        ModeBadge.Background = _state.ModernSimMode
            ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(56, 28, 92))
            : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(27, 38, 59));

        // Axes — bars stay centered by bipolar ±32767 values
        for (int i = 0; i < 8; i++)
        {
            // The offset turns signed axes into a 0-based bar: -32767 becomes 0, 0 becomes 32767
            // (mid-bar), and +32767 becomes 65534.
            AxisRows[i].BarValue = _state.HidAxes[i] + 32767;
            // The explicit "+" is added for non-negative values only, because negatives already
            // carry their own sign.
            AxisRows[i].Readout = $"Raw:{_state.RawAdc[i],4} | {(_state.HidAxes[i] >= 0 ? "+" : "")}{_state.HidAxes[i],6}";
        }

        // Shifter Gear Visualizer
        bool isManual = _state.ActiveProfile == 8 || _state.ActiveProfile == 9 || _state.ActiveProfile == 12 || _state.ActiveProfile == 13;
        // For profiles 8, 9, 12 and 13, gear 0 reads NEUT and gear n reads "GEAR n", except
        // profile 13 with gear 5, which reads REV. Every other profile reads LOW for gears 0..1
        // and HIGH above.
        TxtGearBig.Text = isManual 
            ? (_state.ShifterGear == 0 ? "NEUT" : (_state.ActiveProfile == 13 && _state.ShifterGear == 5 ? "REV" : $"GEAR {_state.ShifterGear}")) 
            : (_state.ShifterGear <= 1 ? "LOW" : "HIGH");
        uint b = _state.HidButtons;
        // New brushes are created on every render, about 30 times a second.
        var accent = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 160, 0));
        var off = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(22, 32, 50));
        var cyan = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 188, 212));
        GateCell1.Background = _state.ShifterGear == 1 ? accent : off;
        GateCell2.Background = _state.ShifterGear == 2 ? accent : off;
        GateCell3.Background = _state.ShifterGear == 3 ? accent : off;
        GateCell4.Background = _state.ShifterGear == 4 ? accent : off;
        GateCellUp.Background = (b & (1u << 18)) != 0 ? cyan : off;   // SW1 (2^18) PAD UP
        GateCellDn.Background = (b & (1u << 19)) != 0 ? cyan : off;   // SW2 (2^19) PAD DN

        // Lamp LED Badges simulation state feedback:
        // - DOUT_1 (Bit 0)  => 1A START Lamp (Yellow/Orange)
        // - DOUT_5 (Bit 4)  => V.R. Red / Shifter UP Lamp
        // - DOUT_6 (Bit 5)  => V.R. Blue / Shifter DN Lamp
        ushort o = _state.ActiveOutputs;
        // Each lamp badge tests one output bit: bit 0 for the start lamp and bits 4..8 for the
        // four coloured lamps and the leader lamp.
        LampBadgeStart.Background = (o & (1 << 0)) != 0 ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(245, 158, 11)) : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(38, 32, 16));
        LampBadgeVr1.Background = (o & (1 << 4)) != 0 ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(229, 57, 53)) : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(43, 18, 24));
        LampBadgeVr2.Background = (o & (1 << 5)) != 0 ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 136, 229)) : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(16, 30, 54));
        LampBadgeVr3.Background = (o & (1 << 6)) != 0 ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(253, 216, 53)) : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(43, 38, 16));
        LampBadgeVr4.Background = (o & (1 << 7)) != 0 ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 200, 83)) : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(16, 41, 27));
        LampBadgeLeader.Background = (o & (1 << 8)) != 0 ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 229, 255)) : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(18, 38, 46));

        // 32-switch matrix
        for (int i = 0; i < 32; i++)
        {
            // Bit i lights cell i. The 1u literal keeps the shift unsigned, so bit 31 is tested
            // like the rest.
            bool isPressed = ((b & (1u << i)) != 0);
            _btnCells[i].Background = isPressed ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 150, 136)) : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(24, 34, 50));
        }

        // Live calibration readout
        int calIdx = Math.Clamp(LstCalAxis.SelectedIndex, 0, 7);
        // The raw ADC value of the selected calibration axis is shown on every render.
        ushort liveRaw = _state.RawAdc[calIdx];
        TxtCalLiveRaw.Text = liveRaw.ToString();
        if (ChkCalAutoTrack.IsChecked == true)
        {
            // Auto-track only widens the range. Min follows readings downward and max follows
            // readings upward, and neither moves back. The center is never auto-tracked.
            if (liveRaw < _calMin[calIdx]) _calMin[calIdx] = liveRaw;
            if (liveRaw > _calMax[calIdx]) _calMax[calIdx] = liveRaw;
            TxtCalMin.Text = _calMin[calIdx].ToString();
            TxtCalMax.Text = _calMax[calIdx].ToString();
        }
    }

    /// <summary>
    /// Turning simulator mode on shows the simulator panel and jumps to the rig tab. Turning it off
    /// releases injected keys, because the injector is only refreshed on simulator ticks.
    /// </summary>
    private void ChkSimMode_Changed(object sender, RoutedEventArgs e)
    {
        bool on = ChkSimMode.IsChecked == true;
        // The null checks let this handler run even when those named elements are not yet
        // assigned.
        if (SimPanel != null) SimPanel.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
        if (on && TabHilRig != null) TabHilRig.IsSelected = true; // auto-jump to the interactive HIL rig
        if (!on) _injector.ReleaseAllKeys();
    }

    /// <summary>
    /// Momentary rig switches. They are true only while the mouse holds the matching button, and
    /// are read on every simulator tick.
    /// </summary>
    private bool _mCoin1, _mCoin2, _mStart, _mSvc, _mTest, _mFire1, _mFire2, _mView, _mPadUp, _mPadDn, _mVr1, _mVr2, _mVr3, _mVr4, _mUp, _mDn, _mLt, _mRt;
    /// <summary>
    /// Yoke position in -1..1 on each axis, set by HilYoke_Mouse. On boards 1 and 3, X is also the
    /// steering input.
    /// </summary>
    private double _hilYokeX;
    private double _hilYokeY;

    /// <summary>
    /// Makes a control act as a push-to-make switch. Pressing sets true. Releasing or leaving the
    /// control sets false, so a drag off the button cannot leave the switch stuck on.
    /// </summary>
    private static void BindMomentarySwitch(UIElement el, Action<bool> setter)
    {
        el.PreviewMouseLeftButtonDown += (_, _) => setter(true);
        el.PreviewMouseLeftButtonUp += (_, _) => setter(false);
        el.MouseLeave += (_, _) => setter(false);
    }

    /// <summary>
    /// Changing the simulated board resets the profile combo to auto-detect and sends auto-detect
    /// (255) to the simulation. That combo change also runs CmbProfile_SelectionChanged, which
    /// sends 255 to the HID client.
    /// </summary>
    private void CmbHilBoard_Changed(object sender, SelectionChangedEventArgs e)
    {
        if (_suppressUiEvents || CmbHilBoard == null) return;
        if (CmbProfile != null) CmbProfile.SelectedIndex = 0;

        _hil.SendHostCommand(3, 255, 0, 0, 0, 0, 0, 0);

        // Board index 10 triggers a motor run tone directly
        if (CmbHilBoard.SelectedIndex == 10)
            _hil.StepVirtualCabinet(10, 0.0, 0.0, 0.0, 0.0, false, false, false, false, false, false, false, false, false, false, false, true, 1, false, false, false, false, false, false, false, false, false, false, true, 560, _state);
    }

    /// <summary>
    /// Turning the injector on also turns on simulator mode, because injector keys are only
    /// refreshed on simulator ticks.
    /// </summary>
    private void ChkLiveInjector_Changed(object sender, RoutedEventArgs e)
    {
        bool on = ChkLiveInjector.IsChecked == true;
        if (on && ChkSimMode.IsChecked != true) ChkSimMode.IsChecked = true; // auto-enable simulator/injector path
        _injector.SetOverlayNoActivate(this, on);
        TxtFooter.Text = on
            ? "LIVE EMULATOR INJECTOR ON (Focus-Preserving Overlay): Click MAME / Supermodel once, then use the Virtual Arcade Rig to play!"
            : "Live Emulator Injector stopped and all virtual keys released.";
    }

    /// <summary>
    /// Returns every rig control to rest and releases all injected keys. The yoke dot goes back to
    /// 66,66, the same spot HilYoke_Mouse uses for a zero yoke.
    /// </summary>
    private void BtnCenterRig_Click(object sender, RoutedEventArgs e)
    {
        HilWheelSlider.Value = 0.0;
        HilGasSlider.Value = 0.0;
        HilBrakeSlider.Value = 0.0;
        _hilYokeX = 0.0;
        _hilYokeY = 0.0;
        System.Windows.Controls.Canvas.SetLeft(HilYokeDot, 66);
        System.Windows.Controls.Canvas.SetTop(HilYokeDot, 66);
        TxtYokeReadout.Text = $"Roll X: 0%  |  Pitch Y: 0%";
        ChkCutGas.IsChecked = false;
        ChkCutBrake.IsChecked = false;
        ChkCutWheel.IsChecked = false;
        _injector.ReleaseAllKeys();
    }

    /// <summary>
    /// Horizontal mouse position maps to steering: x = 78 is centre, and ±68 px is full lock. For
    /// example, x = 44 gives -0.5, which is slider value -50.
    /// </summary>
    private void HilWheel_Mouse(object sender, System.Windows.Input.MouseEventArgs e)
    {
        if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed) return;
        var p = e.GetPosition(HilWheelCanvas);
        double x = Math.Clamp((p.X - 78.0) / 68.0, -1.0, 1.0);
        HilWheelSlider.Value = x * 100.0;
    }

    private void HilWheelSlider_Changed(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        // Slider ±100 turns the wheel graphic ±135°.
        if (WheelRotateTransform != null) WheelRotateTransform.Angle = HilWheelSlider.Value / 100.0 * 135.0;
    }

    /// <summary>
    /// Both axes use centre 76 and a ±68 px range, clamped to -1..1. The dot is then drawn at 66 ±
    /// 62 px. For example, a click at (110,42) gives X = +0.5 and Y = -0.5, and the dot lands at
    /// (97,35).
    /// </summary>
    private void HilYoke_Mouse(object sender, System.Windows.Input.MouseEventArgs e)
    {
        if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed) return;
        var p = e.GetPosition(HilYokeCanvas);
        _hilYokeX = Math.Clamp((p.X - 76.0) / 68.0, -1.0, 1.0);
        _hilYokeY = Math.Clamp((p.Y - 76.0) / 68.0, -1.0, 1.0);
        System.Windows.Controls.Canvas.SetLeft(HilYokeDot, 66.0 + _hilYokeX * 62.0);
        System.Windows.Controls.Canvas.SetTop(HilYokeDot, 66.0 + _hilYokeY * 62.0);
        // The "+0;-0;0" format shows a sign on non-zero values and a bare 0 at centre.
        TxtYokeReadout.Text = $"Roll X: {_hilYokeX * 100.0:+0;-0;0}%  |  Pitch Y: {_hilYokeY * 100.0:+0;-0;0}%";
    }

    private void TglHilHiLo_Changed(object sender, RoutedEventArgs e)
    {
        // Checked means LOW gear. The simulation reads the same IsChecked value on each tick.
        if (TglHilHiLo != null) TglHilHiLo.Content = TglHilHiLo.IsChecked == true ? "SHIFTER: LOW GEAR" : "SHIFTER: HIGH GEAR";
    }

    /// <summary>
    /// Stores the gear for the next simulation step and shows the three gate switches as bits. The
    /// codes are 1→101, 2→011, 3→100, 4→010 and neutral→000, so each gear gives a distinct pattern.
    /// </summary>
    private void SetHilHGate(int gear)
    {
        _hilHGateGear = gear;
        bool c1 = gear == 1 || gear == 3;
        bool c2 = gear == 2 || gear == 4;
        bool c3 = gear == 1 || gear == 2;
        if (TxtHGateSw != null) TxtHGateSw.Text = $"SW:{(c1 ? 1 : 0)}{(c2 ? 1 : 0)}{(c3 ? 1 : 0)}";
    }

    private void BtnGateN_Click(object sender, RoutedEventArgs e) => SetHilHGate(0);
    private void BtnGate1_Click(object sender, RoutedEventArgs e) => SetHilHGate(1);
    private void BtnGate2_Click(object sender, RoutedEventArgs e) => SetHilHGate(2);
    private void BtnGate3_Click(object sender, RoutedEventArgs e) => SetHilHGate(3);
    private void BtnGate4_Click(object sender, RoutedEventArgs e) => SetHilHGate(4);

    private void CmbProfile_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_suppressUiEvents) return;
        // Combo index 0 sends 255 (auto-detect). Index n sends profile n-1, so the "9: …" entry at
        // index 10 sends 9.
        byte prof = CmbProfile.SelectedIndex <= 0 ? (byte)255 : (byte)(CmbProfile.SelectedIndex - 1);
        _hid.SendCommandAndPoll(3, prof);
        _hil.SendHostCommand(3, prof, 0, 0, 0, 0, 0, 0);
    }

    private void BtnToggleLayout_Click(object sender, RoutedEventArgs e)
    {
        // The new mode is the opposite of what the device or simulation last reported, not of the
        // local field. Clicking again before the next poll or step updates _state therefore sends
        // the same mode again.
        _simModernMode = !_state.ModernSimMode;
        byte mode = (byte)(_simModernMode ? 1 : 0);
        _hid.SendCommandAndPoll(8, mode);
        _hil.SendHostCommand(8, mode, 0, 0, 0, 0, 0, 0);
        TxtFooter.Text = _simModernMode
            ? "Switched to Modern PC Sim Wheel Mode (Combined Y + Split Z/Rz Pedals)."
            : "Switched to Native Arcade DirectInput Mode (MAME / Model 2 / Supermodel / CannonBall).";
    }

    private void CmbShifterMode_Changed(object sender, SelectionChangedEventArgs e)
    {
        if (_suppressUiEvents) return;
        // Math.Max turns a missing selection (-1) into mode 0.
        byte mode = (byte)Math.Max(0, CmbShifterMode.SelectedIndex);
        _hid.SendCommandAndPoll(7, mode);
        _hil.SendHostCommand(7, mode, 0, 0, 0, 0, 0, 0);
    }

    /// <summary>
    /// Shows the stored calibration for the newly chosen axis. Import and reset also call it, with
    /// null arguments that it never reads, to refresh the boxes.
    /// </summary>
    private void LstCalAxis_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        int i = Math.Clamp(LstCalAxis.SelectedIndex, 0, 7);
        TxtCalMin.Text = _calMin[i].ToString();
        TxtCalCenter.Text = _calMid[i].ToString();
        TxtCalMax.Text = _calMax[i].ToString();
        // This resets the unipolar box on every selection, so any earlier manual choice for
        // another axis is not kept.
        ChkCalUnipolar.IsChecked = i == 0 || i == 1; // Gas & Brake are unipolar

        // Update GT curve mode dropdown without triggering UI loop
        if (CmbAxisCurve != null)
        {
            // Suppression stops CmbAxisCurve_Changed from sending a live curve command just for
            // showing the stored value.
            _suppressUiEvents = true;
            CmbAxisCurve.SelectedIndex = _calCurve[i];
            _suppressUiEvents = false;
        }
    }

    private void BtnCapMin_Click(object sender, RoutedEventArgs e)
    {
        int i = Math.Clamp(LstCalAxis.SelectedIndex, 0, 7);
        // Each capture button copies whatever raw value the last poll or simulation step left in
        // _state for this axis. Nothing is sent until Apply.
        _calMin[i] = _state.RawAdc[i];
        TxtCalMin.Text = _calMin[i].ToString();
    }

    private void BtnCapCenter_Click(object sender, RoutedEventArgs e)
    {
        int i = Math.Clamp(LstCalAxis.SelectedIndex, 0, 7);
        _calMid[i] = _state.RawAdc[i];
        TxtCalCenter.Text = _calMid[i].ToString();
    }

    private void BtnCapMax_Click(object sender, RoutedEventArgs e)
    {
        int i = Math.Clamp(LstCalAxis.SelectedIndex, 0, 7);
        _calMax[i] = _state.RawAdc[i];
        TxtCalMax.Text = _calMax[i].ToString();
    }

    private void CmbAxisCurve_Changed(object sender, SelectionChangedEventArgs e)
    {
        // Returns early while suppressed, and when the curve combo or axis list is not yet
        // assigned.
        if (_suppressUiEvents || CmbAxisCurve == null || LstCalAxis == null) return;
        int i = Math.Clamp(LstCalAxis.SelectedIndex, 0, 7);
        byte curve = (byte)Math.Clamp(CmbAxisCurve.SelectedIndex, 0, 3);
        _calCurve[i] = curve;

        // Live-send curve without writing flash (axis, deadzone, curve)
        byte dz = (byte)(SldDeadzone != null ? SldDeadzone.Value : 3);
        _hid.SendCommandAndPoll(11, (byte)i, 0, 0, 0, dz, curve, 0);
        _hil.SendHostCommand(11, (byte)i, 0, 0, 0, dz, curve, 0);
    }

    private void BtnApplyCal_Click(object sender, RoutedEventArgs e)
    {
        int idx = Math.Clamp(LstCalAxis.SelectedIndex, 0, 7);
        byte curve = (byte)Math.Clamp(CmbAxisCurve != null ? CmbAxisCurve.SelectedIndex : 0, 0, 3);
        _calCurve[idx] = curve;
        // Packs the flags byte as bit 0 = invert, bit 1 = unipolar, bits 2–3 = curve. For example,
        // invert + unipolar + curve 2 gives 1 | 2 | 8 = 11 (0x0B).
        byte fl = (byte)((ChkCalInvert.IsChecked == true ? 1 : 0)
                      | (ChkCalUnipolar.IsChecked == true ? 2 : 0)
                      | ((curve & 3) << 2));
        // Command 4 sends axis, min, mid, max, deadzone and flags. Per the footer text, the result
        // persists only after the save command.
        _hid.SendCommandAndPoll(4, (byte)idx, _calMin[idx], _calMid[idx], _calMax[idx], (byte)SldDeadzone.Value, fl);
        _hil.SendHostCommand(4, (byte)idx, _calMin[idx], _calMid[idx], _calMax[idx], (byte)SldDeadzone.Value, fl, 0);
        TxtFooter.Text = $"Applied calibration & curve #{curve} to CH{idx} ({_calMin[idx]} .. {_calMid[idx]} .. {_calMax[idx]}). Click SAVE TO FLASH to persist.";
    }

    private void BtnExportJson_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new SaveFileDialog { Filter = "DYNAMO Calibration JSON (*.json)|*.json", FileName = "dynamo_cabinet_profile.json" };
        if (dlg.ShowDialog() == true)
        {
            // The backup holds the combo indexes as shown (index 0 = auto-detect) and copies of
            // the three calibration arrays. Curves and deadzone are not included.
            var cfg = new CalibrationBackupDto
            {
                SelectedProfileIndex = CmbProfile.SelectedIndex,
                ShifterMode = CmbShifterMode.SelectedIndex,
                Min = (ushort[])_calMin.Clone(),
                Mid = (ushort[])_calMid.Clone(),
                Max = (ushort[])_calMax.Clone()
            };
            File.WriteAllText(dlg.FileName, JsonSerializer.Serialize(cfg, new JsonSerializerOptions { WriteIndented = true }));
            TxtFooter.Text = $"Exported calibration backup to {Path.GetFileName(dlg.FileName)}.";
        }
    }

    private void BtnImportJson_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new OpenFileDialog { Filter = "DYNAMO Calibration JSON (*.json)|*.json" };
        if (dlg.ShowDialog() == true)
        {
            var json = File.ReadAllText(dlg.FileName);
            var cfg = JsonSerializer.Deserialize<CalibrationBackupDto>(json);
            // Only a file whose three arrays each hold exactly eight values is applied. Any other
            // parsed result is dropped without a message.
            if (cfg != null && cfg.Min?.Length == 8 && cfg.Mid?.Length == 8 && cfg.Max?.Length == 8)
            {
                Array.Copy(cfg.Min, _calMin, 8);
                Array.Copy(cfg.Mid, _calMid, 8);
                Array.Copy(cfg.Max, _calMax, 8);
                // Setting these indexes runs the profile and shifter handlers when the index
                // actually changes, and those handlers send the restored settings to the device
                // and the simulation.
                CmbProfile.SelectedIndex = Math.Clamp(cfg.SelectedProfileIndex, 0, CmbProfile.Items.Count - 1);
                CmbShifterMode.SelectedIndex = Math.Clamp(cfg.ShifterMode, 0, 2);
                for (int i = 0; i < 8; i++)
                {
                    // Apply to core & Hil
                    byte dz = 3;
                    // The value 2 fills the flags position. In BtnApplyCal_Click's packing, 2 is
                    // the unipolar bit with curve 0, and here it is given to CH0 and CH1 only.
                    byte curve = (byte)((i == 0 || i == 1) ? 2 : 0);
                    _hid.SendCommandAndPoll(4, (byte)i, _calMin[i], _calMid[i], _calMax[i], dz, curve);
                    _hil.SendHostCommand(4, (byte)i, _calMin[i], _calMid[i], _calMax[i], dz, curve, 0);
                }
                // Refreshes the min/mid/max boxes for the selected axis from the imported arrays.
                LstCalAxis_SelectionChanged(this, null!);
                TxtFooter.Text = $"Imported and applied calibration from {Path.GetFileName(dlg.FileName)}.";
            }
        }
    }

    private void BtnSaveFlash_Click(object sender, RoutedEventArgs e)
    {
        _hid.SendCommandAndPoll(5, 0);
        _hil.SendHostCommand(5, 0, 0, 0, 0, 0, 0, 0);
        TxtFooter.Text = "Saved calibration, shifter mode, and profile settings to DYNAMO Core QSPI Flash!";
    }

    private void BtnEnterBootloader_Click(object sender, RoutedEventArgs e)
    {
        // Command 9 is sent only after the user confirms with OK. Cancel sends nothing.
        if (MessageBox.Show("Zero all 24V cabinet lamps/coils and reboot DYNAMO Core into the RPI-RP2 UF2 USB Firmware Drive?\n\n(Drag DYNAMO_Core_v3.4.uf2 onto RPI-RP2 when Windows mounts it — no cabinet door opening required!)",
            "Enter Coin-Door-Closed UF2 Firmware Update Mode", MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.OK)
        {
            _hid.SendCommandAndPoll(9, 0);
            _hil.SendHostCommand(9, 0, 0, 0, 0, 0, 0, 0);
            TxtFooter.Text = "Sent Safe-Off + CMD_ENTER_BOOTLOADER (0x09) -> DYNAMO Core mounting as RPI-RP2 UF2 drive!";
        }
    }

    private void BtnResetDefaults_Click(object sender, RoutedEventArgs e)
    {
        _hid.SendCommandAndPoll(6, 0);
        _hil.SendHostCommand(6, 0, 0, 0, 0, 0, 0, 0);
        // The local arrays are reset to the same defaults the fields start with: min 80 for
        // CH0–CH1 and 350 for the other channels, mid 2048 and max 3745.
        for (int i = 0; i < 8; i++) { _calMin[i] = (ushort)(i < 2 ? 80 : 350); _calMid[i] = 2048; _calMax[i] = 3745; }
        LstCalAxis_SelectionChanged(this, null!);
        TxtFooter.Text = "Reset calibration to factory Sega 5k potentiometer defaults.";
    }

    /// <summary>
    /// Builds the output mask from all ten checkboxes and sends it with the shaker and FFB slider
    /// values, also mirroring them into _state. For example, boxes 1 and 4 checked give mask 0b1001
    /// = 9.
    /// </summary>
    private void PushManualOutputs(ushort pulseMs = 0)
    {
        if (_suppressUiEvents) return;
        ushort o = 0;
        for (int i = 0; i < 10; i++) if (_outChecks[i].IsChecked == true) o |= (ushort)(1 << i);
        // Slider values are truncated to bytes before sending.
        byte shaker = (byte)SldShakerPwm.Value;
        byte ffb = (byte)SldFfbByte.Value;
        _state.ActiveOutputs = o;
        _state.ShakerPwm = shaker;
        _state.FfbCmd = ffb;
        _hid.SendCommandAndPoll(2, 0, o, 0, 0, shaker, ffb, pulseMs);
        _hil.SendHostCommand(2, 0, o, 0, 0, shaker, ffb, pulseMs);
    }

    private void OutputToggle_Changed(object sender, RoutedEventArgs e) => PushManualOutputs(0);
    
    private void SldShakerPwm_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (TxtShakerPwm != null) TxtShakerPwm.Text = ((int)SldShakerPwm.Value).ToString();
        PushManualOutputs(0);
    }
    
    private void SldFfbByte_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (TxtFfbHex != null) TxtFfbHex.Text = $"0x{(int)SldFfbByte.Value:X2}";
        PushManualOutputs(0);
    }
    
    private void BtnPulseShaker_Click(object sender, RoutedEventArgs e)
    {
        // Bit 3 is DOUT 4 in OutputLabels. This pulse is sent directly and does not change the
        // checkboxes or _state.
        _hid.SendCommandAndPoll(2, 0, 1 << 3, 0, 0, 255, 0, 500); // DOUT_4 @ 255 PWM i.e. 100% for 500ms
        _hil.SendHostCommand(2, 0, 1 << 3, 0, 0, 255, 0, 500);
        TxtFooter.Text = "Pulsed OutRun Upright Steering Shaker / VR Motor (DOUT_4 @ 100% PWM) for 500 ms.";
    }
    
    /// <summary>
    /// Lights bit 0 and then bits 4..8 one at a time. Each gets a 400 ms pulse, and a new lamp
    /// starts every 180 ms, so neighbouring lamps overlap. After about 1.1 s, all outputs are
    /// cleared.
    /// </summary>
    private async void BtnVrChase_Click(object sender, RoutedEventArgs e)
    {
        TxtFooter.Text = "Running Virtua Racing / Daytona USA V.R. 1–4 + Race Leader Attract Lamp Chase...";
        int[] ch = { 0, 4, 5, 6, 7, 8 }; // 1A Start, DOUT_5..8 VR/Leader
        foreach (var i in ch)
        {
            ushort mask = (ushort)(1 << i);
            // Writing the mask to _state lets the lamp badges follow the chase on the next render.
            _state.ActiveOutputs = mask;
            _hid.SendCommandAndPoll(2, 0, mask, 0, 0, 0, 0, 400);
            _hil.SendHostCommand(2, 0, mask, 0, 0, 0, 0, 400);
            await System.Threading.Tasks.Task.Delay(180);
        }
        _state.ActiveOutputs = 0;
        _hid.SendCommandAndPoll(2, 0, 0);
        _hil.SendHostCommand(2, 0, 0, 0, 0, 0, 0, 0);
        TxtFooter.Text = "Completed Virtua Racing / Daytona USA Attract Lamp Chase.";
    }

    private void BtnAllOff_Click(object sender, RoutedEventArgs e)
    {
        // With suppression on, clearing ten checkboxes and two sliders does not send a dozen
        // separate output commands. A single all-zero command follows instead.
        _suppressUiEvents = true;
        foreach (var cb in _outChecks) cb.IsChecked = false;
        SldShakerPwm.Value = 0;
        SldFfbByte.Value = 0;
        _suppressUiEvents = false;
        _state.ActiveOutputs = 0;
        _hid.SendCommandAndPoll(2, 0, 0);
        _hil.SendHostCommand(2, 0, 0, 0, 0, 0, 0, 0);
    }

    private void BtnToggleBridge_Click(object sender, RoutedEventArgs e)
    {
        if (_bridge.IsRunning)
        {
            _bridge.Stop();
            BtnToggleBridge.Content = "START TELEMETRY BRIDGE";
        }
        else
        {
            // The bridge is started on the loopback address with ports 8000 and 8001. The button
            // label reflects the new running state.
            _bridge.Start("127.0.0.1", 8000, 8001);
            BtnToggleBridge.Content = "STOP TELEMETRY BRIDGE";
        }
        TxtBridgeStatus.Text = _bridge.StatusText;
    }

    private void BtnExportEmuConfigs_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new OpenFolderDialog
        {
            Title = "Select Destination Folder for Windows 11 Emulator Configs (MAME / Supermodel / CannonBall / Model 2)"
        };
        if (dlg.ShowDialog() == true)
        {
            // The generator returns how many files it wrote, and that count is shown in the
            // footer.
            int count = EmulatorConfigGenerator.ExportAllConfigs(dlg.FolderName);
            TxtFooter.Text = $"Exported {count} ready-to-play Windows 11 emulator config files to {dlg.FolderName}!";
        }
    }

    protected override void OnClosed(EventArgs e)
    {
        // The timer stops before the services are disposed, so no later tick uses a disposed
        // object.
        _pollTimer.Stop();
        _injector.Dispose();
        _bridge.Dispose();
        _hid.Dispose();
        base.OnClosed(e);
    }
}
