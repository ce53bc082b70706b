/*
 * Writes a fixed set of emulator input and setup files under one root folder, and provides helpers
 * for cabinet orientation, leaderboard CSV lines and 2 KB memory card images. ExportAllConfigs is
 * the only member that touches the disk. It passes every literal text through its local WriteFile
 * helper, which builds the folder tree and counts files, and it saves the PowerShell text from
 * GenerateWindows11KioskShellScript as the last file. No state is kept between calls. The
 * memory-card methods share one layout in which data bytes sit at the odd offsets of a 4096-byte
 * image, so the converter, extractor and validator must stay in step.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DynamoStudio.Services
{
    /// <summary>
    /// A static class with no fields, so calls can come in any order and can be repeated freely.
    /// Every configuration text is a literal inside ExportAllConfigs rather than a table. The same
    /// joystick button codes are reused across many of those strings; for example, the first button
    /// is bound to COIN1 in most of them. Remapping one physical control therefore means editing
    /// each string that binds it.
    /// </summary>
    public static class EmulatorConfigGenerator
    {
        /// <summary>
        /// Writes 27 files beneath rootDir, in source order, and returns how many were written.
        /// Each file replaces any existing file at the same path, because File.WriteAllText
        /// overwrites. Nothing is rolled back. If a write throws (bad path, access denied, full
        /// disk), the exception leaves the method, files already written stay on disk, and no count
        /// is returned. A null rootDir makes Path.Combine throw on the first write. A relative
        /// rootDir resolves against the process's current directory.
        /// </summary>
        public static int ExportAllConfigs(string rootDir)
        {
            // Captured by the local WriteFile through the closure and raised only after a file has
            // been written. There is no try/catch, so the method either completes every write or
            // throws, and a normal return always reports the full total.
            int count = 0;
            // Every export goes through this helper, which joins a forward-slash relative path to
            // rootDir, so all output stays under one root, split into per-emulator subfolders. It
            // captures both rootDir and count, so it exists only within ExportAllConfigs and
            // cannot be reused elsewhere.
            void WriteFile(string relPath, string content)
            {
                // Path.Combine returns relPath unchanged when relPath is rooted, so each path
                // passed here must stay relative for the file to land under rootDir. Example:
                // rootDir C:\Out with "MAME/cfg/vr.cfg" gives C:\Out\MAME/cfg/vr.cfg, which
                // Windows accepts with mixed separators.
                string dest = Path.Combine(rootDir, relPath);
                // Creates the whole parent chain, for example both MAME and MAME/cfg on a fresh
                // root, and does nothing when the folders already exist. Without it,
                // File.WriteAllText would throw DirectoryNotFoundException. The null-forgiving
                // operator relies on dest always having a parent, which holds because dest is
                // rootDir plus at least one folder segment.
                Directory.CreateDirectory(Path.GetDirectoryName(dest)!);
                // UTF8Encoding(false) writes UTF-8 without a byte order mark, so each file starts
                // with the first character of its literal, such as the XML declaration or the
                // leading ini comment. The em dashes in several header lines are stored as
                // multi-byte UTF-8 sequences.
                File.WriteAllText(dest, content, new System.Text.UTF8Encoding(false));
                // Runs only after the write returns, so a write that throws is never counted.
                count++;
            }

            // ---------------------------------------------------------------------
            // 1. MAME 16-BIT BASELINE ADDENDUM
            // ---------------------------------------------------------------------
            WriteFile("MAME/MAME_INI_ADDENDUM.txt", @"# ============================================================================
# DYNAMO GAMING — Windows 11 MAME Setup (`mame.ini` settings)
# Copy these settings into your `mame.ini` so MAME reads DYNAMO's 16-bit axes
# and streams live lamps, coin meters, steering shakers & FFB on TCP :8000!
# ============================================================================
joystick                  1
joystick_deadzone         0.02
joystick_saturation       0.98
paddle_device             joystick
adstick_device            joystick
pedal_device              joystick
dial_device               joystick
output                    network
");

            // ---------------------------------------------------------------------
            // 2. MAME CABINET CONFIGS (DRIVER-VERIFIED PORT MAPPINGS)
            // ---------------------------------------------------------------------

            // OutRun (Sega System 16 / System E): Paddle (ADC.0), Gas/Shift (ADC.1), Brake (ADC.2), TimeUp (:SERVICE bit 6)
            WriteFile("MAME/cfg/outrun.cfg", @"<?xml version=""1.0""?>
<!-- DYNAMO GAMING - Cabinet #1: OutRun Upright Pre-Mapped MAME Config (Verified vs MAME segaorun.cpp) -->
<mameconfig version=""10"">
    <system name=""outrun"">
        <input>
            <port tag="":ADC.0"" type=""P1_PADDLE"" mask=""255"" defvalue=""128"">
                <newseq type=""standard"">JOYCODE_1_XAXIS</newseq>
            </port>
            <port tag="":ADC.1"" type=""P1_PEDAL"" mask=""255"" defvalue=""0"">
                <newseq type=""standard"">JOYCODE_1_ZAXIS</newseq>
            </port>
            <port tag="":ADC.2"" type=""P1_PEDAL2"" mask=""255"" defvalue=""0"">
                <newseq type=""standard"">JOYCODE_1_RXAXIS</newseq>
            </port>
            <port tag="":SERVICE"" type=""COIN1"" mask=""64"" defvalue=""64"">
                <newseq type=""standard"">JOYCODE_1_BUTTON1</newseq>
            </port>
            <port tag="":SERVICE"" type=""COIN2"" mask=""128"" defvalue=""128"">
                <newseq type=""standard"">JOYCODE_1_BUTTON18</newseq>
            </port>
            <port tag="":SERVICE"" type=""START1"" mask=""8"" defvalue=""8"">
                <newseq type=""standard"">JOYCODE_1_BUTTON2</newseq>
            </port>
            <port tag="":SERVICE"" type=""SERVICE1"" mask=""4"" defvalue=""4"">
                <newseq type=""standard"">JOYCODE_1_BUTTON3</newseq>
            </port>
            <port tag="":SERVICE"" type=""SERVICE"" mask=""2"" defvalue=""2"">
                <newseq type=""standard"">JOYCODE_1_BUTTON4</newseq>
            </port>
            <port tag="":SERVICE"" type=""P1_BUTTON3"" mask=""16"" defvalue=""0"" toggle=""no"">
                <newseq type=""standard"">JOYCODE_1_BUTTON6</newseq>
            </port>
        </input>
    </system>
</mameconfig>
");

            // Virtua Racing (Sega Model 1 V2+ DSP PCB): Wheel (:WHEEL), Accel (:ACCEL), Brake (:BRAKE), VR 1-4 (:IN.0 bits 5-8), Coins & Starts (:IN.0 / :IN.1)
            WriteFile("MAME/cfg/vr.cfg", @"<?xml version=""1.0""?>
<!-- DYNAMO GAMING - Cabinet #2: Virtua Racing Upright (Model 1 837-8950-01) Pre-Mapped MAME Config (Verified vs MAME model1.cpp) -->
<mameconfig version=""10"">
    <system name=""vr"">
        <input>
            <port tag="":WHEEL"" type=""P1_PADDLE"" mask=""255"" defvalue=""128"">
                <newseq type=""standard"">JOYCODE_1_XAXIS</newseq>
            </port>
            <port tag="":ACCEL"" type=""P1_PEDAL"" mask=""255"" defvalue=""48"">
                <newseq type=""standard"">JOYCODE_1_ZAXIS</newseq>
            </port>
            <port tag="":BRAKE"" type=""P1_PEDAL2"" mask=""255"" defvalue=""48"">
                <newseq type=""standard"">JOYCODE_1_RXAXIS</newseq>
            </port>
            <port tag="":IN.0"" type=""COIN1"" mask=""1"" defvalue=""1"">
                <newseq type=""standard"">JOYCODE_1_BUTTON1</newseq>
            </port>
            <port tag="":IN.0"" type=""COIN2"" mask=""2"" defvalue=""2"">
                <newseq type=""standard"">JOYCODE_1_BUTTON18</newseq>
            </port>
            <port tag="":IN.0"" type=""SERVICE"" mask=""4"" defvalue=""4"">
                <newseq type=""standard"">JOYCODE_1_BUTTON4</newseq>
            </port>
            <port tag="":IN.0"" type=""SERVICE1"" mask=""8"" defvalue=""8"">
                <newseq type=""standard"">JOYCODE_1_BUTTON3</newseq>
            </port>
            <port tag="":IN.0"" type=""START1"" mask=""16"" defvalue=""16"">
                <newseq type=""standard"">JOYCODE_1_BUTTON2</newseq>
            </port>
            <port tag="":IN.0"" type=""P1_BUTTON3"" mask=""32"" defvalue=""32"">
                <newseq type=""standard"">JOYCODE_1_BUTTON14</newseq>
            </port>
            <port tag="":IN.0"" type=""P1_BUTTON4"" mask=""64"" defvalue=""64"">
                <newseq type=""standard"">JOYCODE_1_BUTTON15</newseq>
            </port>
            <port tag="":IN.0"" type=""P1_BUTTON5"" mask=""128"" defvalue=""128"">
                <newseq type=""standard"">JOYCODE_1_BUTTON16</newseq>
            </port>
            <port tag="":IN.1"" type=""P1_BUTTON6"" mask=""1"" defvalue=""1"">
                <newseq type=""standard"">JOYCODE_1_BUTTON17</newseq>
            </port>
            <port tag="":IN.1"" type=""P1_BUTTON7"" mask=""16"" defvalue=""16"">
                <newseq type=""standard"">JOYCODE_1_BUTTON20</newseq>
            </port>
            <port tag="":IN.1"" type=""P1_BUTTON8"" mask=""32"" defvalue=""32"">
                <newseq type=""standard"">JOYCODE_1_BUTTON19</newseq>
            </port>
        </input>
    </system>
</mameconfig>
");

            // After Burner II (Sega X-Board / System 16C): Stick X (:mainpcb:ADC0), Stick Y (:mainpcb:ADC1), Stick Z/Throttle (:mainpcb:ADC2), Button 1/2 (:mainpcb:IO1PORTA bits 4, 5)
            WriteFile("MAME/cfg/aburner2.cfg", @"<?xml version=""1.0""?>
<!-- DYNAMO GAMING - Cabinet #3: After Burner II Upright (X-Board) Pre-Mapped MAME Config (Verified vs MAME segaxbd.cpp) -->
<mameconfig version=""10"">
    <system name=""aburner2"">
        <input>
            <port tag="":mainpcb:ADC0"" type=""P1_AD_STICK_X"" mask=""255"" defvalue=""128"">
                <newseq type=""standard"">JOYCODE_1_XAXIS</newseq>
            </port>
            <port tag="":mainpcb:ADC1"" type=""P1_AD_STICK_Y"" mask=""255"" defvalue=""128"">
                <newseq type=""standard"">JOYCODE_1_YAXIS</newseq>
            </port>
            <port tag="":mainpcb:ADC2"" type=""P1_AD_STICK_Z"" mask=""255"" defvalue=""128"">
                <newseq type=""standard"">JOYCODE_1_ZAXIS</newseq>
            </port>
            <port tag="":mainpcb:IO1PORTA"" type=""P1_BUTTON1"" mask=""16"" defvalue=""16"">
                <newseq type=""standard"">JOYCODE_1_BUTTON5</newseq>
            </port>
            <port tag="":mainpcb:IO1PORTA"" type=""P1_BUTTON2"" mask=""32"" defvalue=""32"">
                <newseq type=""standard"">JOYCODE_1_BUTTON6</newseq>
            </port>
            <port tag="":mainpcb:IO1PORTA"" type=""COIN1"" mask=""64"" defvalue=""64"">
                <newseq type=""standard"">JOYCODE_1_BUTTON1</newseq>
            </port>
            <port tag="":mainpcb:IO1PORTA"" type=""COIN2"" mask=""128"" defvalue=""128"">
                <newseq type=""standard"">JOYCODE_1_BUTTON18</newseq>
            </port>
            <port tag="":mainpcb:IO1PORTA"" type=""START1"" mask=""8"" defvalue=""8"">
                <newseq type=""standard"">JOYCODE_1_BUTTON2</newseq>
            </port>
            <port tag="":mainpcb:IO1PORTA"" type=""SERVICE1"" mask=""4"" defvalue=""4"">
                <newseq type=""standard"">JOYCODE_1_BUTTON3</newseq>
            </port>
            <port tag="":mainpcb:IO1PORTA"" type=""SERVICE"" mask=""2"" defvalue=""2"">
                <newseq type=""standard"">JOYCODE_1_BUTTON4</newseq>
            </port>
        </input>
    </system>
</mameconfig>
");

            // Power Drift (Sega Y-Board / Y-2): Steer (:ADC.5), Gas (:ADC.4), Brake (:ADC.3), Chat/Task (:GENERAL bit 5)
            WriteFile("MAME/cfg/pdrift.cfg", @"<?xml version=""1.0""?>
<!-- DYNAMO GAMING - Cabinet #4: Power Drift Upright (Y-Board) Pre-Mapped MAME Config (Verified vs MAME segaybd.cpp) -->
<mameconfig version=""10"">
    <system name=""pdrift"">
        <input>
            <port tag="":ADC.5"" type=""P1_PADDLE"" mask=""255"" defvalue=""128"">
                <newseq type=""standard"">JOYCODE_1_XAXIS</newseq>
            </port>
            <port tag="":ADC.4"" type=""P1_PEDAL"" mask=""255"" defvalue=""0"">
                <newseq type=""standard"">JOYCODE_1_ZAXIS</newseq>
            </port>
            <port tag="":ADC.3"" type=""P1_PEDAL2"" mask=""255"" defvalue=""0"">
                <newseq type=""standard"">JOYCODE_1_RXAXIS</newseq>
            </port>
            <port tag="":GENERAL"" type=""P1_BUTTON3"" mask=""32"" defvalue=""0"" toggle=""no"">
                <newseq type=""standard"">JOYCODE_1_BUTTON6</newseq>
            </port>
            <port tag="":GENERAL"" type=""COIN1"" mask=""64"" defvalue=""64"">
                <newseq type=""standard"">JOYCODE_1_BUTTON1</newseq>
            </port>
            <port tag="":GENERAL"" type=""COIN2"" mask=""128"" defvalue=""128"">
                <newseq type=""standard"">JOYCODE_1_BUTTON18</newseq>
            </port>
            <port tag="":GENERAL"" type=""START1"" mask=""8"" defvalue=""8"">
                <newseq type=""standard"">JOYCODE_1_BUTTON2</newseq>
            </port>
            <port tag="":GENERAL"" type=""SERVICE1"" mask=""4"" defvalue=""4"">
                <newseq type=""standard"">JOYCODE_1_BUTTON3</newseq>
            </port>
            <port tag="":GENERAL"" type=""SERVICE"" mask=""2"" defvalue=""2"">
                <newseq type=""standard"">JOYCODE_1_BUTTON4</newseq>
            </port>
        </input>
    </system>
</mameconfig>
");

            // ---------------------------------------------------------------------
            // 3. MVS ARCADE EXTERNAL EMULATORS
            // ---------------------------------------------------------------------

            // A. Supermodel (Sega Model 3)
            WriteFile("Supermodel/Supermodel.ini", @"; ============================================================================
; DYNAMO GAMING — Supermodel (Sega Model 3) Windows 11 Config (`Supermodel.ini`)
; Launch with: Supermodel.exe scud.zip -outputs=net
; ============================================================================
[ Global ]
InputSystem = dinput
Outputs = net

InputSteering = ""JOY1_XAXIS""
InputAccelerator = ""JOY1_ZAXIS""
InputBrake = ""JOY1_RXAXIS""
InputGearShift1 = ""JOY1_BUTTON9""
InputGearShift2 = ""JOY1_BUTTON10""
InputGearShift3 = ""JOY1_BUTTON11""
InputGearShift4 = ""JOY1_BUTTON12""
InputGearShiftN = ""JOY1_BUTTON13""
InputGearShiftUp = ""JOY1_BUTTON19""
InputGearShiftDown = ""JOY1_BUTTON20""
InputVR1 = ""JOY1_BUTTON14""
InputVR2 = ""JOY1_BUTTON15""
InputVR3 = ""JOY1_BUTTON16""
InputVR4 = ""JOY1_BUTTON17""
InputViewChange = ""JOY1_BUTTON7""
InputHandBrake = ""JOY1_RYAXIS""
InputStart1 = ""JOY1_BUTTON2""
InputCoin1 = ""JOY1_BUTTON1""
InputCoin2 = ""JOY1_BUTTON18""
InputServiceA = ""JOY1_BUTTON3""
InputTestA = ""JOY1_BUTTON4""
");

            // B. CannonBall (Sega OutRun)
            WriteFile("CannonBall/config.xml", @"<?xml version=""1.0"" encoding=""utf-8""?>
<!-- DYNAMO GAMING — CannonBall OutRun Windows 11 Cabinet Config -->
<config>
    <video>
        <mode>1</mode>
        <fps>2</fps>
        <widescreen>1</widescreen>
        <hires>1</hires>
    </video>
    <controls axis=""1"">
        <gear>2</gear>
        <rumble>1</rumble>
        <steerspeed>3</steerspeed>
        <pedalspeed>4</pedalspeed>
        <padconfig>
            <acc>5</acc>
            <brake>6</brake>
            <gear1>8</gear1>
            <gear2>9</gear2>
            <start>1</start>
            <coin>0</coin>
            <menu>2</menu>
            <view>6</view>
        </padconfig>
        <analog enabled=""1"">
            <axis>
                <wheel>0</wheel>
                <accel>2</accel>
                <brake>3</brake>
            </axis>
        </analog>
    </controls>
</config>
");

            // C. Model2Emulator Daytona v1.1a
            WriteFile("Model2Emulator/DAYTONA_WINDOWS11_SETUP.txt", @"============================================================================
DYNAMO GAMING — Daytona USA (Nebula Model 2 Emulator v1.1a) Windows 11 Guide
============================================================================
1. Ensure DYNAMO is in 'ARCADE DIRECTINPUT' mode (default blue indicator in DynamoStudio).
2. Open `EMULATOR.INI` in your Model 2 Emulator folder and verify:
     UseRawInput=0
     EnableFF=1
3. Launch `emulator_multicpu.exe`, load `Daytona USA`, click Game -> Configure Controls:
   - Check the [x] Analog box next to Steering, Accelerate, and Brake!
   - Click Steering Left/Right and turn your cabinet wheel (`JOY1 X-Axis`).
   - Click Accelerate and press your Gas pedal (`JOY1 Z-Axis`).
   - Click Brake and press your Brake pedal (`JOY1 Rx-Axis`).
   - Bind Gear 1..4 to DYNAMO Buttons 9, 10, 11, 12 (and Shift Up/Down or Neutral as desired).
   - Bind VR1..VR4 View Buttons to DYNAMO Buttons 14, 15, 16, 17, Start=Button 2, Coin=Button 1.
4. For Live Cabinet Lamps (`Start`, `VR 1-4`, `Race Leader`) & 8-Bit Drive Board FFB:
   - Either run `MAMEHooker` / `OutputBlaster` pointed to UDP `127.0.0.1:8001` (with DynamoStudio Bridge ON),
     OR point MAMEHooker / BackForceFeeder directly to DYNAMO's USB CDC COM Port @ `1000000` baud!
");

            // ---------------------------------------------------------------------
            // 4. MVS ARCADE: CAPCOM, SNK, NAMCO, MIDWAY, ATARI + 3-BOARD CONVERTER
            // ---------------------------------------------------------------------

            // Capcom CPS1 / CPS2 Street Fighter II / UMK3 / MK2 + Native 10 Kick Kit + Run Sensor (Port 0 via 8255 PPI :IN0)
            foreach (var cps in new[] { "sf2", "sf2ce" })
            {
                // The $ applies only to the path argument, which produces sf2.cfg and sf2ce.cfg.
                // Inside the XML, the ROM name is spliced into the system element by ending one
                // verbatim string right after name=", appending cps, and starting a new verbatim
                // string with the closing quote. With cps = "sf2" the element reads <system
                // name="sf2">. The two generated files differ only in that name and in their path.
                WriteFile($"MAME/cfg/{cps}.cfg", @"<?xml version=""1.0""?>
<!-- DYNAMO GAMING - Native JAMMA + Capcom CPS1 10-Pin Kick Harness MAME Config (Verified vs MAME cps1.cpp) -->
<mameconfig version=""10"">
    <system name=""" + cps + @""">
        <input>
            <port tag="":IN0"" type=""COIN1"" mask=""1"" defvalue=""1""><newseq type=""standard"">JOYCODE_1_BUTTON1</newseq></port>
            <port tag="":IN0"" type=""COIN2"" mask=""2"" defvalue=""2""><newseq type=""standard"">JOYCODE_1_BUTTON19</newseq></port>
            <port tag="":IN0"" type=""SERVICE1"" mask=""4"" defvalue=""4""><newseq type=""standard"">JOYCODE_1_BUTTON3</newseq></port>
            <port tag="":IN0"" type=""START1"" mask=""16"" defvalue=""16""><newseq type=""standard"">JOYCODE_1_BUTTON2</newseq></port>
            <port tag="":IN0"" type=""START2"" mask=""32"" defvalue=""32""><newseq type=""standard"">JOYCODE_1_BUTTON20</newseq></port>
            <port tag="":IN0"" type=""SERVICE"" mask=""64"" defvalue=""64""><newseq type=""standard"">JOYCODE_1_BUTTON4</newseq></port>
            <port tag="":IN1"" type=""P1_JOYSTICK_RIGHT"" mask=""1"" defvalue=""1""><newseq type=""standard"">JOYCODE_1_HAT1RIGHT OR JOYCODE_1_BUTTON12</newseq></port>
            <port tag="":IN1"" type=""P1_JOYSTICK_LEFT"" mask=""2"" defvalue=""2""><newseq type=""standard"">JOYCODE_1_HAT1LEFT OR JOYCODE_1_BUTTON11</newseq></port>
            <port tag="":IN1"" type=""P1_JOYSTICK_DOWN"" mask=""4"" defvalue=""4""><newseq type=""standard"">JOYCODE_1_HAT1DOWN OR JOYCODE_1_BUTTON10</newseq></port>
            <port tag="":IN1"" type=""P1_JOYSTICK_UP"" mask=""8"" defvalue=""8""><newseq type=""standard"">JOYCODE_1_HAT1UP OR JOYCODE_1_BUTTON9</newseq></port>
            <port tag="":IN1"" type=""P1_BUTTON1"" mask=""16"" defvalue=""16""><newseq type=""standard"">JOYCODE_1_BUTTON13</newseq></port>
            <port tag="":IN1"" type=""P1_BUTTON2"" mask=""32"" defvalue=""32""><newseq type=""standard"">JOYCODE_1_BUTTON14</newseq></port>
            <port tag="":IN1"" type=""P1_BUTTON3"" mask=""64"" defvalue=""64""><newseq type=""standard"">JOYCODE_1_BUTTON15</newseq></port>
            <port tag="":IN1"" type=""P2_JOYSTICK_RIGHT"" mask=""256"" defvalue=""256""><newseq type=""standard"">JOYCODE_1_BUTTON24</newseq></port>
            <port tag="":IN1"" type=""P2_JOYSTICK_LEFT"" mask=""512"" defvalue=""512""><newseq type=""standard"">JOYCODE_1_BUTTON23</newseq></port>
            <port tag="":IN1"" type=""P2_JOYSTICK_DOWN"" mask=""1024"" defvalue=""1024""><newseq type=""standard"">JOYCODE_1_BUTTON22</newseq></port>
            <port tag="":IN1"" type=""P2_JOYSTICK_UP"" mask=""2048"" defvalue=""2048""><newseq type=""standard"">JOYCODE_1_BUTTON21</newseq></port>
            <port tag="":IN1"" type=""P2_BUTTON1"" mask=""4096"" defvalue=""4096""><newseq type=""standard"">JOYCODE_1_BUTTON25</newseq></port>
            <port tag="":IN1"" type=""P2_BUTTON2"" mask=""8192"" defvalue=""8192""><newseq type=""standard"">JOYCODE_1_BUTTON26</newseq></port>
            <port tag="":IN1"" type=""P2_BUTTON3"" mask=""16384"" defvalue=""16384""><newseq type=""standard"">JOYCODE_1_BUTTON27</newseq></port>
            <port tag="":IN2"" type=""P1_BUTTON4"" mask=""1"" defvalue=""1""><newseq type=""standard"">JOYCODE_1_BUTTON16</newseq></port>
            <port tag="":IN2"" type=""P1_BUTTON5"" mask=""2"" defvalue=""2""><newseq type=""standard"">JOYCODE_1_BUTTON17</newseq></port>
            <port tag="":IN2"" type=""P1_BUTTON6"" mask=""4"" defvalue=""4""><newseq type=""standard"">JOYCODE_1_BUTTON18</newseq></port>
            <port tag="":IN2"" type=""P2_BUTTON4"" mask=""16"" defvalue=""16""><newseq type=""standard"">JOYCODE_1_BUTTON28</newseq></port>
            <port tag="":IN2"" type=""P2_BUTTON5"" mask=""32"" defvalue=""32""><newseq type=""standard"">JOYCODE_1_BUTTON29</newseq></port>
            <port tag="":IN2"" type=""P2_BUTTON6"" mask=""64"" defvalue=""64""><newseq type=""standard"">JOYCODE_1_BUTTON30</newseq></port>
        </input>
    </system>
</mameconfig>
");
            }

            // Capcom CPS2 Super Street Fighter II Turbo (34-Pin Kick Kit + Digital Volume :DIGITALVOL VOLUME_DOWN/UP Select/Start)
            WriteFile("MAME/cfg/ssf2t.cfg", @"<?xml version=""1.0""?>
<!-- DYNAMO GAMING - Native JAMMA + Capcom CPS2 34-Pin Kick & Digital Volume MAME Config (Verified vs MAME cps2.cpp) -->
<mameconfig version=""10"">
    <system name=""ssf2t"">
        <input>
            <port tag="":IN0"" type=""P1_JOYSTICK_RIGHT"" mask=""1"" defvalue=""1""><newseq type=""standard"">JOYCODE_1_HAT1RIGHT OR JOYCODE_1_BUTTON12</newseq></port>
            <port tag="":IN0"" type=""P1_JOYSTICK_LEFT"" mask=""2"" defvalue=""2""><newseq type=""standard"">JOYCODE_1_HAT1LEFT OR JOYCODE_1_BUTTON11</newseq></port>
            <port tag="":IN0"" type=""P1_JOYSTICK_DOWN"" mask=""4"" defvalue=""4""><newseq type=""standard"">JOYCODE_1_HAT1DOWN OR JOYCODE_1_BUTTON10</newseq></port>
            <port tag="":IN0"" type=""P1_JOYSTICK_UP"" mask=""8"" defvalue=""8""><newseq type=""standard"">JOYCODE_1_HAT1UP OR JOYCODE_1_BUTTON9</newseq></port>
            <port tag="":IN0"" type=""P1_BUTTON1"" mask=""16"" defvalue=""16""><newseq type=""standard"">JOYCODE_1_BUTTON13</newseq></port>
            <port tag="":IN0"" type=""P1_BUTTON2"" mask=""32"" defvalue=""32""><newseq type=""standard"">JOYCODE_1_BUTTON14</newseq></port>
            <port tag="":IN0"" type=""P1_BUTTON3"" mask=""64"" defvalue=""64""><newseq type=""standard"">JOYCODE_1_BUTTON15</newseq></port>
            <port tag="":IN0"" type=""P2_JOYSTICK_RIGHT"" mask=""256"" defvalue=""256""><newseq type=""standard"">JOYCODE_1_BUTTON24</newseq></port>
            <port tag="":IN0"" type=""P2_JOYSTICK_LEFT"" mask=""512"" defvalue=""512""><newseq type=""standard"">JOYCODE_1_BUTTON23</newseq></port>
            <port tag="":IN0"" type=""P2_JOYSTICK_DOWN"" mask=""1024"" defvalue=""1024""><newseq type=""standard"">JOYCODE_1_BUTTON22</newseq></port>
            <port tag="":IN0"" type=""P2_JOYSTICK_UP"" mask=""2048"" defvalue=""2048""><newseq type=""standard"">JOYCODE_1_BUTTON21</newseq></port>
            <port tag="":IN0"" type=""P2_BUTTON1"" mask=""4096"" defvalue=""4096""><newseq type=""standard"">JOYCODE_1_BUTTON25</newseq></port>
            <port tag="":IN0"" type=""P2_BUTTON2"" mask=""8192"" defvalue=""8192""><newseq type=""standard"">JOYCODE_1_BUTTON26</newseq></port>
            <port tag="":IN0"" type=""P2_BUTTON3"" mask=""16384"" defvalue=""16384""><newseq type=""standard"">JOYCODE_1_BUTTON27</newseq></port>
            <port tag="":IN1"" type=""P1_BUTTON4"" mask=""1"" defvalue=""1""><newseq type=""standard"">JOYCODE_1_BUTTON16</newseq></port>
            <port tag="":IN1"" type=""P1_BUTTON5"" mask=""2"" defvalue=""2""><newseq type=""standard"">JOYCODE_1_BUTTON17</newseq></port>
            <port tag="":IN1"" type=""P1_BUTTON6"" mask=""4"" defvalue=""4""><newseq type=""standard"">JOYCODE_1_BUTTON18</newseq></port>
            <port tag="":IN1"" type=""P2_BUTTON4"" mask=""16"" defvalue=""16""><newseq type=""standard"">JOYCODE_1_BUTTON28</newseq></port>
            <port tag="":IN1"" type=""P2_BUTTON5"" mask=""32"" defvalue=""32""><newseq type=""standard"">JOYCODE_1_BUTTON29</newseq></port>
            <port tag="":IN2"" type=""SERVICE"" mask=""2"" defvalue=""2""><newseq type=""standard"">JOYCODE_1_BUTTON4</newseq></port>
            <port tag="":IN2"" type=""SERVICE1"" mask=""4"" defvalue=""4""><newseq type=""standard"">JOYCODE_1_BUTTON3</newseq></port>
            <port tag="":IN2"" type=""START1"" mask=""256"" defvalue=""256""><newseq type=""standard"">JOYCODE_1_BUTTON2</newseq></port>
            <port tag="":IN2"" type=""START2"" mask=""512"" defvalue=""512""><newseq type=""standard"">JOYCODE_1_BUTTON20</newseq></port>
            <port tag="":IN2"" type=""COIN1"" mask=""4096"" defvalue=""4096""><newseq type=""standard"">JOYCODE_1_BUTTON1</newseq></port>
            <port tag="":IN2"" type=""COIN2"" mask=""8192"" defvalue=""8192""><newseq type=""standard"">JOYCODE_1_BUTTON19</newseq></port>
            <port tag="":IN2"" type=""P2_BUTTON6"" mask=""16384"" defvalue=""16384""><newseq type=""standard"">JOYCODE_1_BUTTON30</newseq></port>
            <port tag="":DIGITALVOL"" type=""VOLUME_DOWN"" mask=""1"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON32</newseq></port>
            <port tag="":DIGITALVOL"" type=""VOLUME_UP"" mask=""2"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON31</newseq></port>
        </input>
    </system>
</mameconfig>
");

            // Namco Tekken 3 (System 12) JVS Bus (Player 1 :JVS_PLAYER1 / Player 2 :JVS_PLAYER2)
            WriteFile("MAME/cfg/tekken3.cfg", @"<?xml version=""1.0""?>
<!-- DYNAMO GAMING - Namco System 12 Tekken 3 Native JAMMA + Kick Harness MAME Config (Verified vs MAME namcos12.cpp) -->
<mameconfig version=""10"">
    <system name=""tekken3"">
        <input>
            <port tag="":JVS_COIN1"" type=""COIN1"" mask=""1"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON1</newseq></port>
            <port tag="":JVS_COIN2"" type=""COIN2"" mask=""1"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON19</newseq></port>
            <port tag="":JVS_SYSTEM"" type=""SERVICE"" mask=""128"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON4</newseq></port>
            <port tag="":JVS_PLAYER1"" type=""START1"" mask=""128"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON2</newseq></port>
            <port tag="":JVS_PLAYER1"" type=""SERVICE1"" mask=""64"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON3</newseq></port>
            <port tag="":JVS_PLAYER1"" type=""P1_JOYSTICK_UP"" mask=""32"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_HAT1UP OR JOYCODE_1_BUTTON9</newseq></port>
            <port tag="":JVS_PLAYER1"" type=""P1_JOYSTICK_DOWN"" mask=""16"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_HAT1DOWN OR JOYCODE_1_BUTTON10</newseq></port>
            <port tag="":JVS_PLAYER1"" type=""P1_JOYSTICK_LEFT"" mask=""8"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_HAT1LEFT OR JOYCODE_1_BUTTON11</newseq></port>
            <port tag="":JVS_PLAYER1"" type=""P1_JOYSTICK_RIGHT"" mask=""4"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_HAT1RIGHT OR JOYCODE_1_BUTTON12</newseq></port>
            <port tag="":JVS_PLAYER1"" type=""P1_BUTTON1"" mask=""2"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON13</newseq></port>
            <port tag="":JVS_PLAYER1"" type=""P1_BUTTON2"" mask=""1"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON14</newseq></port>
            <port tag="":JVS_PLAYER1"" type=""P1_BUTTON3"" mask=""16384"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON16</newseq></port>
            <port tag="":JVS_PLAYER1"" type=""P1_BUTTON4"" mask=""8192"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON17</newseq></port>
            <port tag="":JVS_PLAYER2"" type=""START2"" mask=""128"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON20</newseq></port>
            <port tag="":JVS_PLAYER2"" type=""P2_JOYSTICK_UP"" mask=""32"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON21</newseq></port>
            <port tag="":JVS_PLAYER2"" type=""P2_JOYSTICK_DOWN"" mask=""16"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON22</newseq></port>
            <port tag="":JVS_PLAYER2"" type=""P2_JOYSTICK_LEFT"" mask=""8"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON23</newseq></port>
            <port tag="":JVS_PLAYER2"" type=""P2_JOYSTICK_RIGHT"" mask=""4"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON24</newseq></port>
            <port tag="":JVS_PLAYER2"" type=""P2_BUTTON1"" mask=""2"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON25</newseq></port>
            <port tag="":JVS_PLAYER2"" type=""P2_BUTTON2"" mask=""1"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON26</newseq></port>
            <port tag="":JVS_PLAYER2"" type=""P2_BUTTON3"" mask=""16384"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON28</newseq></port>
            <port tag="":JVS_PLAYER2"" type=""P2_BUTTON4"" mask=""8192"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON29</newseq></port>
        </input>
    </system>
</mameconfig>
");

            // Midway Mortal Kombat II (:IN0 JOYSTICK / :IN1 start/coin/tilt / :IN2 Kick & Run)
            WriteFile("MAME/cfg/mk2.cfg", @"<?xml version=""1.0""?>
<!-- DYNAMO GAMING - Midway Mortal Kombat II Native JAMMA + Kick Harness + Opto Tilt MAME Config (Verified vs MAME midtunit.cpp) -->
<mameconfig version=""10"">
    <system name=""mk2"">
        <input>
            <port tag="":IN0"" type=""P1_JOYSTICK_UP"" mask=""1"" defvalue=""1""><newseq type=""standard"">JOYCODE_1_HAT1UP OR JOYCODE_1_BUTTON9</newseq></port>
            <port tag="":IN0"" type=""P1_JOYSTICK_DOWN"" mask=""2"" defvalue=""2""><newseq type=""standard"">JOYCODE_1_HAT1DOWN OR JOYCODE_1_BUTTON10</newseq></port>
            <port tag="":IN0"" type=""P1_JOYSTICK_LEFT"" mask=""4"" defvalue=""4""><newseq type=""standard"">JOYCODE_1_HAT1LEFT OR JOYCODE_1_BUTTON11</newseq></port>
            <port tag="":IN0"" type=""P1_JOYSTICK_RIGHT"" mask=""8"" defvalue=""8""><newseq type=""standard"">JOYCODE_1_HAT1RIGHT OR JOYCODE_1_BUTTON12</newseq></port>
            <port tag="":IN0"" type=""P1_BUTTON1"" mask=""16"" defvalue=""16""><newseq type=""standard"">JOYCODE_1_BUTTON13</newseq></port>
            <port tag="":IN0"" type=""P1_BUTTON2"" mask=""32"" defvalue=""32""><newseq type=""standard"">JOYCODE_1_BUTTON14</newseq></port>
            <port tag="":IN0"" type=""P1_BUTTON3"" mask=""64"" defvalue=""64""><newseq type=""standard"">JOYCODE_1_BUTTON15</newseq></port>
            <port tag="":IN0"" type=""P2_JOYSTICK_UP"" mask=""256"" defvalue=""256""><newseq type=""standard"">JOYCODE_1_BUTTON21</newseq></port>
            <port tag="":IN0"" type=""P2_JOYSTICK_DOWN"" mask=""512"" defvalue=""512""><newseq type=""standard"">JOYCODE_1_BUTTON22</newseq></port>
            <port tag="":IN0"" type=""P2_JOYSTICK_LEFT"" mask=""1024"" defvalue=""1024""><newseq type=""standard"">JOYCODE_1_BUTTON23</newseq></port>
            <port tag="":IN0"" type=""P2_JOYSTICK_RIGHT"" mask=""2048"" defvalue=""2048""><newseq type=""standard"">JOYCODE_1_BUTTON24</newseq></port>
            <port tag="":IN0"" type=""P2_BUTTON1"" mask=""4096"" defvalue=""4096""><newseq type=""standard"">JOYCODE_1_BUTTON25</newseq></port>
            <port tag="":IN0"" type=""P2_BUTTON2"" mask=""8192"" defvalue=""8192""><newseq type=""standard"">JOYCODE_1_BUTTON26</newseq></port>
            <port tag="":IN0"" type=""P2_BUTTON3"" mask=""16384"" defvalue=""16384""><newseq type=""standard"">JOYCODE_1_BUTTON27</newseq></port>
            <port tag="":IN1"" type=""COIN1"" mask=""1"" defvalue=""1""><newseq type=""standard"">JOYCODE_1_BUTTON1</newseq></port>
            <port tag="":IN1"" type=""COIN2"" mask=""2"" defvalue=""2""><newseq type=""standard"">JOYCODE_1_BUTTON19</newseq></port>
            <port tag="":IN1"" type=""START1"" mask=""4"" defvalue=""4""><newseq type=""standard"">JOYCODE_1_BUTTON2</newseq></port>
            <port tag="":IN1"" type=""TILT"" mask=""8"" defvalue=""8""><newseq type=""standard"">JOYCODE_1_BUTTON8</newseq></port>
            <port tag="":IN1"" type=""SERVICE"" mask=""16"" defvalue=""16""><newseq type=""standard"">JOYCODE_1_BUTTON4</newseq></port>
            <port tag="":IN1"" type=""START2"" mask=""32"" defvalue=""32""><newseq type=""standard"">JOYCODE_1_BUTTON20</newseq></port>
            <port tag="":IN1"" type=""SERVICE1"" mask=""64"" defvalue=""64""><newseq type=""standard"">JOYCODE_1_BUTTON3</newseq></port>
            <port tag="":IN1"" type=""VOLUME_DOWN"" mask=""2048"" defvalue=""2048""><newseq type=""standard"">JOYCODE_1_BUTTON32</newseq></port>
            <port tag="":IN1"" type=""VOLUME_UP"" mask=""4096"" defvalue=""4096""><newseq type=""standard"">JOYCODE_1_BUTTON31</newseq></port>
            <port tag="":IN2"" type=""P1_BUTTON4"" mask=""1"" defvalue=""1""><newseq type=""standard"">JOYCODE_1_BUTTON16</newseq></port>
            <port tag="":IN2"" type=""P1_BUTTON5"" mask=""2"" defvalue=""2""><newseq type=""standard"">JOYCODE_1_BUTTON17</newseq></port>
            <port tag="":IN2"" type=""P1_BUTTON6"" mask=""4"" defvalue=""4""><newseq type=""standard"">JOYCODE_1_BUTTON18</newseq></port>
            <port tag="":IN2"" type=""P2_BUTTON4"" mask=""16"" defvalue=""16""><newseq type=""standard"">JOYCODE_1_BUTTON28</newseq></port>
            <port tag="":IN2"" type=""P2_BUTTON5"" mask=""32"" defvalue=""32""><newseq type=""standard"">JOYCODE_1_BUTTON29</newseq></port>
            <port tag="":IN2"" type=""P2_BUTTON6"" mask=""64"" defvalue=""64""><newseq type=""standard"">JOYCODE_1_BUTTON30</newseq></port>
        </input>
    </system>
</mameconfig>
");

            // Midway Ultimate Mortal Kombat 3 (Active-Low :IN0 JOYSTICK / :IN1 Triple Punch / :IN2 Optical Tilt)
            WriteFile("MAME/cfg/umk3.cfg", @"<?xml version=""1.0""?>
<!-- DYNAMO GAMING - Midway Ultimate Mortal Kombat 3 Native JAMMA + Kick/Run + Opto Tilt MAME Config (Verified vs MAME midwunit.cpp) -->
<mameconfig version=""10"">
    <system name=""umk3"">
        <input>
            <port tag="":IN0"" type=""P1_JOYSTICK_UP"" mask=""1"" defvalue=""1""><newseq type=""standard"">JOYCODE_1_HAT1UP OR JOYCODE_1_BUTTON9</newseq></port>
            <port tag="":IN0"" type=""P1_JOYSTICK_DOWN"" mask=""2"" defvalue=""2""><newseq type=""standard"">JOYCODE_1_HAT1DOWN OR JOYCODE_1_BUTTON10</newseq></port>
            <port tag="":IN0"" type=""P1_JOYSTICK_LEFT"" mask=""4"" defvalue=""4""><newseq type=""standard"">JOYCODE_1_HAT1LEFT OR JOYCODE_1_BUTTON11</newseq></port>
            <port tag="":IN0"" type=""P1_JOYSTICK_RIGHT"" mask=""8"" defvalue=""8""><newseq type=""standard"">JOYCODE_1_HAT1RIGHT OR JOYCODE_1_BUTTON12</newseq></port>
            <port tag="":IN0"" type=""P1_BUTTON1"" mask=""16"" defvalue=""16""><newseq type=""standard"">JOYCODE_1_BUTTON13</newseq></port>
            <port tag="":IN0"" type=""P1_BUTTON2"" mask=""32"" defvalue=""32""><newseq type=""standard"">JOYCODE_1_BUTTON14</newseq></port>
            <port tag="":IN0"" type=""P1_BUTTON3"" mask=""64"" defvalue=""64""><newseq type=""standard"">JOYCODE_1_BUTTON15</newseq></port>
            <port tag="":IN0"" type=""P2_JOYSTICK_UP"" mask=""256"" defvalue=""256""><newseq type=""standard"">JOYCODE_1_BUTTON21</newseq></port>
            <port tag="":IN0"" type=""P2_JOYSTICK_DOWN"" mask=""512"" defvalue=""512""><newseq type=""standard"">JOYCODE_1_BUTTON22</newseq></port>
            <port tag="":IN0"" type=""P2_JOYSTICK_LEFT"" mask=""1024"" defvalue=""1024""><newseq type=""standard"">JOYCODE_1_BUTTON23</newseq></port>
            <port tag="":IN0"" type=""P2_JOYSTICK_RIGHT"" mask=""2048"" defvalue=""2048""><newseq type=""standard"">JOYCODE_1_BUTTON24</newseq></port>
            <port tag="":IN0"" type=""P2_BUTTON1"" mask=""4096"" defvalue=""4096""><newseq type=""standard"">JOYCODE_1_BUTTON25</newseq></port>
            <port tag="":IN0"" type=""P2_BUTTON2"" mask=""8192"" defvalue=""8192""><newseq type=""standard"">JOYCODE_1_BUTTON26</newseq></port>
            <port tag="":IN0"" type=""P2_BUTTON3"" mask=""16384"" defvalue=""16384""><newseq type=""standard"">JOYCODE_1_BUTTON27</newseq></port>
            <port tag="":IN1"" type=""P1_BUTTON4"" mask=""1"" defvalue=""1""><newseq type=""standard"">JOYCODE_1_BUTTON16</newseq></port>
            <port tag="":IN1"" type=""P1_BUTTON5"" mask=""2"" defvalue=""2""><newseq type=""standard"">JOYCODE_1_BUTTON17</newseq></port>
            <port tag="":IN1"" type=""P1_BUTTON6"" mask=""4"" defvalue=""4""><newseq type=""standard"">JOYCODE_1_BUTTON18</newseq></port>
            <port tag="":IN1"" type=""P2_BUTTON4"" mask=""16"" defvalue=""16""><newseq type=""standard"">JOYCODE_1_BUTTON28</newseq></port>
            <port tag="":IN1"" type=""P2_BUTTON5"" mask=""32"" defvalue=""32""><newseq type=""standard"">JOYCODE_1_BUTTON29</newseq></port>
            <port tag="":IN1"" type=""P2_BUTTON6"" mask=""64"" defvalue=""64""><newseq type=""standard"">JOYCODE_1_BUTTON30</newseq></port>
            <port tag="":IN2"" type=""COIN1"" mask=""1"" defvalue=""1""><newseq type=""standard"">JOYCODE_1_BUTTON1</newseq></port>
            <port tag="":IN2"" type=""COIN2"" mask=""2"" defvalue=""2""><newseq type=""standard"">JOYCODE_1_BUTTON19</newseq></port>
            <port tag="":IN2"" type=""START1"" mask=""4"" defvalue=""4""><newseq type=""standard"">JOYCODE_1_BUTTON2</newseq></port>
            <port tag="":IN2"" type=""TILT"" mask=""8"" defvalue=""8""><newseq type=""standard"">JOYCODE_1_BUTTON8</newseq></port>
            <port tag="":IN2"" type=""SERVICE"" mask=""16"" defvalue=""16""><newseq type=""standard"">JOYCODE_1_BUTTON4</newseq></port>
            <port tag="":IN2"" type=""START2"" mask=""32"" defvalue=""32""><newseq type=""standard"">JOYCODE_1_BUTTON20</newseq></port>
            <port tag="":IN2"" type=""SERVICE1"" mask=""64"" defvalue=""64""><newseq type=""standard"">JOYCODE_1_BUTTON3</newseq></port>
            <port tag="":IN2"" type=""VOLUME_DOWN"" mask=""2048"" defvalue=""2048""><newseq type=""standard"">JOYCODE_1_BUTTON32</newseq></port>
            <port tag="":IN2"" type=""VOLUME_UP"" mask=""4096"" defvalue=""4096""><newseq type=""standard"">JOYCODE_1_BUTTON31</newseq></port>
        </input>
    </system>
</mameconfig>
");

            // ---------------------------------------------------------------------
            // 4. 3-BOARD CONVERTER SUITE (15-25)KHz VGA Sync + 5V Pin 13 AMSI + JVS/Naomi, Dial G&G, Run Optical & Neo Key RFID)
            // ---------------------------------------------------------------------

            // Adapter 09 (0x5): Namco System 22 Ridge Racer & Time Crisis (Hammer MG :AN3)
            WriteFile("MAME/cfg/ridgerac.cfg", @"<?xml version=""1.0""?>
<!-- DYNAMO GAMING - Adapter 09 (0x5): Namco System 22 Ridge Racer Pre-Mapped MAME Config -->
<mameconfig version=""10"">
    <system name=""ridgerac"">
        <input>
            <port tag="":AN0"" type=""P1_PADDLE"" mask=""255"" defvalue=""128""><newseq type=""standard"">JOYCODE_1_XAXIS</newseq></port>
            <port tag="":AN1"" type=""P1_PEDAL"" mask=""255"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_ZAXIS</newseq></port>
            <port tag="":AN2"" type=""P1_PEDAL2"" mask=""255"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_RXAXIS</newseq></port>
            <port tag="":AN3"" type=""P1_PEDAL3"" mask=""255"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_RYAXIS</newseq></port>
            <port tag="":MCU:IN0"" type=""COIN1"" mask=""1"" defvalue=""1""><newseq type=""standard"">JOYCODE_1_BUTTON1</newseq></port>
            <port tag="":MCU:IN0"" type=""START1"" mask=""4"" defvalue=""4""><newseq type=""standard"">JOYCODE_1_BUTTON2</newseq></port>
            <port tag="":MCU:IN0"" type=""SERVICE1"" mask=""8"" defvalue=""8""><newseq type=""standard"">JOYCODE_1_BUTTON3</newseq></port>
        </input>
    </system>
</mameconfig>
");

            // Namco Time Crisis (Gun Shot Triggers :MCU:IN1, Coin/Start :MCU:IN0)
            WriteFile("MAME/cfg/timecris.cfg", @"<?xml version=""1.0""?>
<!-- DYNAMO GAMING - Adapter 09 (0x5): Namco Time Crisis Action Pedal + 24V Slide-Recoil MAME Config -->
<mameconfig version=""10"">
    <system name=""timecris"">
        <input>
            <port tag="":MCU:IN1"" type=""P1_BUTTON2"" mask=""16"" defvalue=""16""><newseq type=""standard"">JOYCODE_1_BUTTON16</newseq></port>
            <port tag="":MCU:IN1"" type=""P1_BUTTON1"" mask=""32"" defvalue=""32""><newseq type=""standard"">JOYCODE_1_BUTTON17</newseq></port>
            <port tag="":MCU:IN0"" type=""COIN1"" mask=""1"" defvalue=""1""><newseq type=""standard"">JOYCODE_1_BUTTON1</newseq></port>
            <port tag="":MCU:IN0"" type=""START1"" mask=""4"" defvalue=""4""><newseq type=""standard"">JOYCODE_1_BUTTON2</newseq></port>
        </input>
    </system>
</mameconfig>
");

            // Adapter 10 (0x2): Atari / Midway S.F. Rush (Wheel AN0, Gas AN1, Brake AN2, AN3)
            WriteFile("MAME/cfg/sfrush.cfg", @"<?xml version=""1.0""?>
<!-- DYNAMO GAMING - Adapter 10 (0x2): Atari / Midway San Francisco Rush Pre-Mapped MAME Config -->
<mameconfig version=""10"">
    <system name=""sfrush"">
        <input>
            <port tag="":AN0"" type=""P1_PADDLE"" mask=""255"" defvalue=""128""><newseq type=""standard"">JOYCODE_1_XAXIS</newseq></port>
            <port tag="":AN1"" type=""P1_PEDAL"" mask=""255"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_ZAXIS</newseq></port>
            <port tag="":AN2"" type=""P1_PEDAL2"" mask=""255"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_RXAXIS</newseq></port>
            <port tag="":AN3"" type=""P1_PEDAL3"" mask=""255"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_RYAXIS</newseq></port>
            <port tag="":IN0"" type=""COIN1"" mask=""1"" defvalue=""1""><newseq type=""standard"">JOYCODE_1_BUTTON1</newseq></port>
            <port tag="":IN0"" type=""START1"" mask=""4"" defvalue=""4""><newseq type=""standard"">JOYCODE_1_BUTTON2</newseq></port>
            <port tag="":IN1"" type=""P1_BUTTON1"" mask=""1"" defvalue=""1""><newseq type=""standard"">JOYCODE_1_BUTTON7</newseq></port>
            <port tag="":IN1"" type=""P1_BUTTON2"" mask=""2"" defvalue=""2""><newseq type=""standard"">JOYCODE_1_BUTTON14</newseq></port>
            <port tag="":IN1"" type=""P1_BUTTON3"" mask=""4"" defvalue=""4""><newseq type=""standard"">JOYCODE_1_BUTTON15</newseq></port>
            <port tag="":IN1"" type=""P1_BUTTON4"" mask=""8"" defvalue=""8""><newseq type=""standard"">JOYCODE_1_BUTTON16</newseq></port>
        </input>
    </system>
</mameconfig>
");

            // Adapter 11 (0x1): Taito Chase H.Q. (Paddle :STEER, Pedal :ACCEL, Brake :BRAKE)
            WriteFile("MAME/cfg/chasehq.cfg", @"<?xml version=""1.0""?>
<!-- DYNAMO GAMING - Adapter 11 (0x1): Taito Chase H.Q. Pre-Mapped MAME Config -->
<mameconfig version=""10"">
    <system name=""chasehq"">
        <input>
            <port tag="":STEER"" type=""P1_PADDLE"" mask=""255"" defvalue=""128""><newseq type=""standard"">JOYCODE_1_XAXIS</newseq></port>
            <port tag="":ACCEL"" type=""P1_PEDAL"" mask=""255"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_ZAXIS</newseq></port>
            <port tag="":BRAKE"" type=""P1_PEDAL2"" mask=""255"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_RXAXIS</newseq></port>
            <port tag="":IN0"" type=""COIN1"" mask=""1"" defvalue=""1""><newseq type=""standard"">JOYCODE_1_BUTTON1</newseq></port>
            <port tag="":IN0"" type=""START1"" mask=""4"" defvalue=""4""><newseq type=""standard"">JOYCODE_1_BUTTON2</newseq></port>
            <port tag="":IN0"" type=""P1_BUTTON1"" mask=""16"" defvalue=""16""><newseq type=""standard"">JOYCODE_1_BUTTON5</newseq></port>
            <port tag="":IN0"" type=""P1_BUTTON2"" mask=""32"" defvalue=""0"" toggle=""no""><newseq type=""standard"">JOYCODE_1_BUTTON6</newseq></port>
        </input>
    </system>
</mameconfig>
");

            // ---------------------------------------------------------------------
            // 5. EXTERNAL EMULATORS & NEO-GEO/SFII NATIVE
            // ---------------------------------------------------------------------

            // Flycast (Sega NAOMI)
            WriteFile("Flycast/emu.cfg", @"# DYNAMO GAMING — Flycast (Sega NAOMI / JVS) Pre-Mapped 1000 Hz Profile (VID_1209 / PID_5E6A)
[input]
maple_sdl_joystick_0 = 0
MouseSensitivity = 100

[sdl_joy_0]
axis_x = 0
axis_z = 2
axis_rx = 3
btn_start = 1
btn_dpad1_up = 18
btn_dpad1_down = 19
btn_a = 4
btn_b = 5
btn_x = 6
");

            // TeknoParrot (Sega Lindbergh / Namco System 357)
            WriteFile("TeknoParrot/UserProfiles/OutRun2SPX.xml", @"<?xml version=""1.0"" encoding=""utf-8""?>
<!-- DYNAMO GAMING — OutRun 2 SP SDX (Sega Lindbergh) Pre-Mapped Profile (VID_1209 / PID_5E6A) -->
<GameProfile>
  <GameName>OutRun 2 SP SDX</GameName>
  <UseDirectInput>true</UseDirectInput>
  <JoystickButtons>
    <JoystickButtons><ButtonName>Wheel Axis</ButtonName><InputMapping>Analog0</InputMapping><DirectInputButton><JoystickGuid>00005e6a-1209-0000-0000-504944564944</JoystickGuid><IsAxis>true</IsAxis><AxisIndex>0</AxisIndex></DirectInputButton></JoystickButtons>
    <JoystickButtons><ButtonName>Gas</ButtonName><InputMapping>Analog2</InputMapping><DirectInputButton><JoystickGuid>00005e6a-1209-0000-0000-504944564944</JoystickGuid><IsAxis>true</IsAxis><AxisIndex>2</AxisIndex></DirectInputButton></JoystickButtons>
    <JoystickButtons><ButtonName>Brake</ButtonName><InputMapping>Analog4</InputMapping><DirectInputButton><JoystickGuid>00005e6a-1209-0000-0000-504944564944</JoystickGuid><IsAxis>true</IsAxis><AxisIndex>3</AxisIndex></DirectInputButton></JoystickButtons>
  </JoystickButtons>
</GameProfile>
");

            // Unlike the profile above it, this profile holds only the game name and the
            // DirectInput switch, with no JoystickButtons list, so the file defines no axis or
            // button bindings of its own.
            WriteFile("TeknoParrot/UserProfiles/Daytona3.xml", @"<?xml version=""1.0"" encoding=""utf-8""?>
<!-- DYNAMO GAMING — Daytona Championship USA Pre-Mapped Profile (VID_1209 / PID_5E6A) -->
<GameProfile>
  <GameName>Daytona Championship USA</GameName>
  <UseDirectInput>true</UseDirectInput>
</GameProfile>
");

            WriteFile("TeknoParrot/FFBPlugin/FFBPlugin.ini", @"; DYNAMO GAMING — Boomslangnz FFB Arcade Plugin -> DYNAMO Telemetry Bridge (UDP 127.0.0.1:8001)
[Settings]
DeviceGUID=00005e6a-1209-0000-0000-504944564944
EnableForceSpringEffect=1
ForceSpringStrength=35
EnableOutputs=1
OutputBlasterUDP=1
UDPOutputHost=127.0.0.1
UDPOutputPort=8001
");

            // Neo-Geo MVS + SFII Native 10 (All 28 Buttons Enabled)
            WriteFile("MAME/cfg/neogeo.cfg", @"<?xml version=""1.0""?>
<!-- DYNAMO GAMING - Native Neo-Geo MVS 1/2/4/6-Slot Big Red & Candy Config (Buttons A-D + Edge Pin 26/d Select Up/Down + MV-ELA/MV-LED) -->
<mameconfig version=""10"">
    <system name=""neogeo"">
        <input>
            <port tag="":AUDIO_COIN"" type=""COIN1"" mask=""1"" defvalue=""1""><newseq type=""standard"">JOYCODE_1_BUTTON1</newseq></port>
            <port tag="":AUDIO_COIN"" type=""COIN2"" mask=""2"" defvalue=""2""><newseq type=""standard"">JOYCODE_1_BUTTON19</newseq></port>
            <port tag="":AUDIO_COIN"" type=""SERVICE1"" mask=""4"" defvalue=""4""><newseq type=""standard"">JOYCODE_1_BUTTON3</newseq></port>
            <port tag="":TEST"" type=""SERVICE"" mask=""128"" defvalue=""128""><newseq type=""standard"">JOYCODE_1_BUTTON4</newseq></port>
            <port tag="":START"" type=""START1"" mask=""1"" defvalue=""1""><newseq type=""standard"">JOYCODE_1_BUTTON2</newseq></port>
            <port tag="":START"" type=""SELECT1"" mask=""2"" defvalue=""2""><newseq type=""standard"">JOYCODE_1_BUTTON17</newseq></port>
            <port tag="":START"" type=""START2"" mask=""4"" defvalue=""4""><newseq type=""standard"">JOYCODE_1_BUTTON20</newseq></port>
            <port tag="":START"" type=""SELECT2"" mask=""8"" defvalue=""8""><newseq type=""standard"">JOYCODE_1_BUTTON29</newseq></port>
            <port tag="":P1"" type=""P1_JOYSTICK_UP"" mask=""1"" defvalue=""1""><newseq type=""standard"">JOYCODE_1_HAT1UP OR JOYCODE_1_BUTTON9</newseq></port>
            <port tag="":P1"" type=""P1_JOYSTICK_DOWN"" mask=""2"" defvalue=""2""><newseq type=""standard"">JOYCODE_1_HAT1DOWN OR JOYCODE_1_BUTTON10</newseq></port>
            <port tag="":P1"" type=""P1_JOYSTICK_LEFT"" mask=""4"" defvalue=""4""><newseq type=""standard"">JOYCODE_1_HAT1LEFT OR JOYCODE_1_BUTTON11</newseq></port>
            <port tag="":P1"" type=""P1_JOYSTICK_RIGHT"" mask=""8"" defvalue=""8""><newseq type=""standard"">JOYCODE_1_HAT1RIGHT OR JOYCODE_1_BUTTON12</newseq></port>
            <port tag="":P1"" type=""P1_BUTTON1"" mask=""16"" defvalue=""16""><newseq type=""standard"">JOYCODE_1_BUTTON13</newseq></port>
            <port tag="":P1"" type=""P1_BUTTON2"" mask=""32"" defvalue=""32""><newseq type=""standard"">JOYCODE_1_BUTTON14</newseq></port>
            <port tag="":P1"" type=""P1_BUTTON3"" mask=""64"" defvalue=""64""><newseq type=""standard"">JOYCODE_1_BUTTON15</newseq></port>
            <port tag="":P1"" type=""P1_BUTTON4"" mask=""128"" defvalue=""128""><newseq type=""standard"">JOYCODE_1_BUTTON16</newseq></port>
            <port tag="":P2"" type=""P2_JOYSTICK_UP"" mask=""1"" defvalue=""1""><newseq type=""standard"">JOYCODE_1_BUTTON21</newseq></port>
            <port tag="":P2"" type=""P2_JOYSTICK_DOWN"" mask=""2"" defvalue=""2""><newseq type=""standard"">JOYCODE_1_BUTTON22</newseq></port>
            <port tag="":P2"" type=""P2_JOYSTICK_LEFT"" mask=""4"" defvalue=""4""><newseq type=""standard"">JOYCODE_1_BUTTON23</newseq></port>
            <port tag="":P2"" type=""P2_JOYSTICK_RIGHT"" mask=""8"" defvalue=""8""><newseq type=""standard"">JOYCODE_1_BUTTON24</newseq></port>
            <port tag="":P2"" type=""P2_BUTTON1"" mask=""16"" defvalue=""16""><newseq type=""standard"">JOYCODE_1_BUTTON25</newseq></port>
            <port tag="":P2"" type=""P2_BUTTON2"" mask=""32"" defvalue=""32""><newseq type=""standard"">JOYCODE_1_BUTTON26</newseq></port>
            <port tag="":P2"" type=""P2_BUTTON3"" mask=""64"" defvalue=""64""><newseq type=""standard"">JOYCODE_1_BUTTON27</newseq></port>
            <port tag="":P2"" type=""P2_BUTTON4"" mask=""128"" defvalue=""128""><newseq type=""standard"">JOYCODE_1_BUTTON28</newseq></port>
        </input>
    </system>
</mameconfig>
");

            // Nintendo DK + Adapter 14 Inverter
            WriteFile("MAME/cfg/dkong.cfg", @"<?xml version=""1.0""?>
<!-- DYNAMO GAMING - Adapter 14 (DYN-ARC-23): Nintendo Donkey Kong Upright (Sanyo 20EZ RGB Inverter) MAME Config -->
<mameconfig version=""10"">
    <system name=""dkong"">
        <input>
            <port tag="":IN0"" type=""P1_JOYSTICK_RIGHT"" mask=""1"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_HAT1RIGHT OR JOYCODE_1_BUTTON12</newseq></port>
            <port tag="":IN0"" type=""P1_JOYSTICK_LEFT"" mask=""2"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_HAT1LEFT OR JOYCODE_1_BUTTON11</newseq></port>
            <port tag="":IN0"" type=""P1_JOYSTICK_UP"" mask=""4"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_HAT1UP OR JOYCODE_1_BUTTON9</newseq></port>
            <port tag="":IN0"" type=""P1_JOYSTICK_DOWN"" mask=""8"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_HAT1DOWN OR JOYCODE_1_BUTTON10</newseq></port>
            <port tag="":IN0"" type=""P1_BUTTON1"" mask=""16"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON13</newseq></port>
            <port tag="":IN1"" type=""P2_JOYSTICK_RIGHT"" mask=""1"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON24</newseq></port>
            <port tag="":IN1"" type=""P2_JOYSTICK_LEFT"" mask=""2"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON23</newseq></port>
            <port tag="":IN1"" type=""P2_JOYSTICK_UP"" mask=""4"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON21</newseq></port>
            <port tag="":IN1"" type=""P2_JOYSTICK_DOWN"" mask=""8"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON22</newseq></port>
            <port tag="":IN1"" type=""P2_BUTTON1"" mask=""16"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON25</newseq></port>
            <port tag="":IN2"" type=""START1"" mask=""4"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON2</newseq></port>
            <port tag="":IN2"" type=""START2"" mask=""8"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON20</newseq></port>
            <port tag="":IN2"" type=""COIN1"" mask=""128"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON1</newseq></port>
        </input>
    </system>
</mameconfig>
");

            // VS. UniSystem Native
            WriteFile("MAME/cfg/vsnes.cfg", @"<?xml version=""1.0""?>
<!-- DYNAMO GAMING - Adapter 14 (DYN-ARC-23): Nintendo VS. UniSystem / PlayChoice-10 MAME Config -->
<mameconfig version=""10"">
    <system name=""vsnes"">
        <input>
            <port tag="":IN0"" type=""P1_BUTTON1"" mask=""1"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON13</newseq></port>
            <port tag="":IN0"" type=""P1_BUTTON2"" mask=""2"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON14</newseq></port>
            <port tag="":IN0"" type=""START1"" mask=""4"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON2</newseq></port>
            <port tag="":IN0"" type=""START2"" mask=""8"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON20</newseq></port>
            <port tag="":IN0"" type=""P1_JOYSTICK_UP"" mask=""16"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_HAT1UP OR JOYCODE_1_BUTTON9</newseq></port>
            <port tag="":IN0"" type=""P1_JOYSTICK_DOWN"" mask=""32"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_HAT1DOWN OR JOYCODE_1_BUTTON10</newseq></port>
            <port tag="":IN0"" type=""P1_JOYSTICK_LEFT"" mask=""64"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_HAT1LEFT OR JOYCODE_1_BUTTON11</newseq></port>
            <port tag="":IN0"" type=""P1_JOYSTICK_RIGHT"" mask=""128"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_HAT1RIGHT OR JOYCODE_1_BUTTON12</newseq></port>
            <port tag="":IN2"" type=""COIN1"" mask=""32"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON1</newseq></port>
            <port tag="":IN2"" type=""COIN2"" mask=""64"" defvalue=""0""><newseq type=""standard"">JOYCODE_1_BUTTON19</newseq></port>
        </input>
    </system>
</mameconfig>
");

            // Candy Cab TATE CAVE (MAME `ddp3` / DoDonPachi DaiOuJou) — Rotated 90° CCW & Core v3.4 15 Hz Autofire!
            WriteFile("MAME/cfg/ddp3.cfg", @"<?xml version=""1.0""?>
<!-- DYNAMO GAMING - Candy Cab TATE Cave Shmup (DoDonPachi) w/ Core v3.4 Hardware Sync-Locked Autofire (Btn C/4 -> 15/30Hz Shot A!) -->
<mameconfig version=""10"">
    <system name=""ddp3"">
        <video><target index=""0"" rotate=""270"" /></video>
        <input>
            <port tag="":IN0"" type=""COIN1"" mask=""1"" defvalue=""1""><newseq type=""standard"">JOYCODE_1_BUTTON1</newseq></port>
            <port tag="":IN0"" type=""START1"" mask=""4"" defvalue=""4""><newseq type=""standard"">JOYCODE_1_BUTTON2</newseq></port>
            <port tag="":IN1"" type=""P1_JOYSTICK_UP"" mask=""1"" defvalue=""1""><newseq type=""standard"">JOYCODE_1_HAT1UP OR JOYCODE_1_BUTTON9</newseq></port>
            <port tag="":IN1"" type=""P1_JOYSTICK_DOWN"" mask=""2"" defvalue=""2""><newseq type=""standard"">JOYCODE_1_HAT1DOWN OR JOYCODE_1_BUTTON10</newseq></port>
            <port tag="":IN1"" type=""P1_JOYSTICK_LEFT"" mask=""4"" defvalue=""4""><newseq type=""standard"">JOYCODE_1_HAT1LEFT OR JOYCODE_1_BUTTON11</newseq></port>
            <port tag="":IN1"" type=""P1_JOYSTICK_RIGHT"" mask=""8"" defvalue=""8""><newseq type=""standard"">JOYCODE_1_HAT1RIGHT OR JOYCODE_1_BUTTON12</newseq></port>
            <port tag="":IN1"" type=""P1_BUTTON1"" mask=""16"" defvalue=""16""><newseq type=""standard"">JOYCODE_1_BUTTON13</newseq></port>
            <port tag="":IN1"" type=""P1_BUTTON2"" mask=""32"" defvalue=""32""><newseq type=""standard"">JOYCODE_1_BUTTON14</newseq></port>
            <port tag="":IN1"" type=""P1_BUTTON3"" mask=""64"" defvalue=""64""><newseq type=""standard"">JOYCODE_1_BUTTON15</newseq></port>
        </input>
    </system>
</mameconfig>
");

            // ---------------------------------------------------------------------
            // 6. DYNAMO GAMING WINDOWS 11 KIOSK / IDLE ATTRACT LOOP POWERSHELL SCRIPT
            // ---------------------------------------------------------------------
            WriteFile("Windows11_Kiosk_Shell/Install_Dynamo_Arcade_Kiosk_Shell.ps1", GenerateWindows11KioskShellScript());

            // Reached only after all 27 writes succeed, so the caller always receives 27 here. Any
            // failure leaves through an exception instead.
            return count;
        }

        /// <summary>
        /// Returns the PowerShell text that ExportAllConfigs saves as the kiosk installer. It has
        /// no side effects, so it can also be called to show or copy the script without exporting
        /// anything. The script's -RestoreDesktop branch is tested first and exits, so it wins when
        /// both switches are given; it removes the per-user Shell override. -EnableKiosk points
        /// that override at the frontend path and turns off toast notifications. With neither
        /// switch the script changes nothing. -DryRun makes either branch print what it would do
        /// and exit before touching the registry.
        /// </summary>
        public static string GenerateWindows11KioskShellScript()
        {
            // A verbatim string without the $ prefix, so PowerShell variables such as $FrontendExe
            // pass through literally, and each doubled quote becomes a single quote in the script.
            // $ErrorActionPreference = 'Stop' makes a failing cmdlet end the script.
            // Remove-ItemProperty is the exception: it is told to continue silently, so restoring
            // works even when no Shell value exists. New-Item -Force creates a missing key before
            // Set-ItemProperty writes to it. All writes target HKCU, so only the account that runs
            // the script is affected.
            return @"param(
    [string]$FrontendExe = ""C:\Arcade\AttractMode\attract.exe"",
    [switch]$EnableKiosk,
    [switch]$RestoreDesktop,
    [switch]$DryRun
)
$ErrorActionPreference = 'Stop'
$RegWinlogon = 'HKCU:\Software\Microsoft\Windows NT\CurrentVersion\Winlogon'
$RegPush     = 'HKCU:\Software\Microsoft\Windows\CurrentVersion\Notifications\Settings'

if ($RestoreDesktop) {
    if ($DryRun) { Write-Host '[DRY-RUN] Would restore Windows 11 Explorer shell (explorer.exe)'; exit 0 }
    Remove-ItemProperty -Path $RegWinlogon -Name 'Shell' -ErrorAction SilentlyContinue
    Write-Host '[OK] Restored standard Windows 11 Desktop (explorer.exe) on next sign-in!' -ForegroundColor Green
    exit 0
}

if ($EnableKiosk) {
    if ($DryRun) { Write-Host ""[DRY-RUN] Would set HKCU Winlogon\Shell -> $FrontendExe & mute toast popups""; exit 0 }
    if (!(Test-Path $RegWinlogon)) { New-Item -Path $RegWinlogon -Force | Out-Null }
    Set-ItemProperty -Path $RegWinlogon -Name 'Shell' -Value $FrontendExe -Type String
    if (!(Test-Path $RegPush)) { New-Item -Path $RegPush -Force | Out-Null }
    Set-ItemProperty -Path $RegPush -Name 'NOC_GLOBAL_SETTING_TOASTS_ENABLED' -Value 0 -Type DWord
    Write-Host ""[OK] Enabled DYNAMO Instant-Boot Arcade Kiosk Shell -> $FrontendExe"" -ForegroundColor Cyan
    Write-Host '     (Run with -RestoreDesktop anytime or press Ctrl+Shift+Esc -> explorer.exe to return to Windows)' -ForegroundColor Gray
}
";
        }

        /// <summary>
        /// Classifies cabinet tilt from accelerometer readings in g. It returns a label, a MAME
        /// command-line rotate switch and a screen rotation in degrees, always taken together from
        /// one of three fixed tuples. Only the X reading can produce a rotated (TATE) result; Y
        /// only has to be smaller in magnitude. Each call judges its inputs alone, with no memory
        /// of earlier readings, so values hovering near the threshold can flip the result from one
        /// call to the next.
        /// </summary>
        public static (string Orientation, string MameRotateArgs, int ScreenRotation) ComputeTateOrientation(double accelXg, double accelYg)
        {
            // X must strictly dominate Y in magnitude, and |X| must reach 0.6 g. Examples: (0.9,
            // 0.2) passes; (0.5, 0.1) fails the threshold; (0.8, 0.8) fails because equal
            // magnitudes are not greater; (0.6, 0.0) passes because the threshold is inclusive.
            // NaN in either input makes every comparison false and falls through to the upright
            // result.
            if (Math.Abs(accelXg) > Math.Abs(accelYg) && Math.Abs(accelXg) >= 0.6)
            {
                // The sign of X picks the direction. Positive X gives TATE_CW_90 with -ror and
                // 270; negative X gives TATE_CCW_90 with -rol and 90. The >= 0 test never sees
                // zero here, because the condition above already requires |X| of at least 0.6.
                // Example: -0.7 g yields ("TATE_CCW_90", "-rol", 90).
                return accelXg >= 0 ? ("TATE_CW_90", "-ror", 270) : ("TATE_CCW_90", "-rol", 90);
            }
            // Returned for level or ambiguous readings. That covers anything below the threshold
            // and any case where Y is at least as large as X. Example: (0.1, 0.98) returns
            // ("YOKO_0", "-norotate", 0).
            return ("YOKO_0", "-norotate", 0);
        }

        /// <summary>
        /// Builds one comma-separated line with five fields: a hex UID padded to 14 digits, three
        /// initials, the lowercased ROM name, the score and the play count. Fields are joined
        /// without quoting, so no value may contain a comma if the column count is to stay fixed.
        /// Null initials are treated as empty, but a null gameRom throws NullReferenceException at
        /// ToLowerInvariant. Example: uid 0x010203, initials "j.d-42", gameRom "SF2", score 12500,
        /// plays 3 gives "00000000010203,JD4,sf2,12500,3".
        /// </summary>
        public static string FormatNfcLeaderboardEntry(ulong nfcUid, string initials, string gameRom, int score, int totalPlays)
        {
            // Collects at most three accepted characters. It starts empty, so a missing or fully
            // rejected name falls through to the UID-derived initials below.
            string clean = "";
            // Uppercasing uses the invariant culture and happens before filtering, so lowercase
            // letters are accepted. A null value becomes the empty string, and then the loop body
            // never runs.
            foreach (char c in (initials ?? "").ToUpperInvariant())
            {
                // Keeps only ASCII A–Z and 0–9 by range checks. Spaces, punctuation and any
                // non-ASCII letter are dropped, even an accented letter that ToUpperInvariant
                // turned uppercase. Example: "j.d-42" keeps J, D and 4.
                if ((c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9')) clean += c;
                // The check follows the append, so the length never exceeds three, and the loop
                // stops at the third kept character. For "j.d-42" the result is "JD4", and the
                // trailing 2 is never examined.
                if (clean.Length == 3) break;
            }
            // Partial initials are discarded, not padded. "ab" yields only two valid characters
            // and is replaced entirely by three letters taken from the UID, so the output always
            // has exactly three initials.
            if (clean.Length < 3)
            {
                // Letter table for the fallback. Each index is a value modulo 26, so it is always
                // in range.
                char[] pool = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();
                // Takes three overlapping shifts of the UID, each reduced modulo 26, so a given
                // UID always maps to the same letters. Example, uid 0x010203 = 66051: 66051>>16 =
                // 1 gives B; 66051>>8 = 258, and 258 % 26 = 24 gives Y; 66051 % 26 = 11 gives L,
                // so the initials are "BYL". Only residues are kept, so different UIDs can share
                // the same letters.
                clean = $"{pool[(nfcUid >> 16) % 26]}{pool[(nfcUid >> 8) % 26]}{pool[nfcUid % 26]}";
            }
            // X14 gives uppercase hex, zero-padded to at least 14 digits. A UID of 2^56 or more
            // needs more digits and prints longer, so the column is exactly 14 characters only
            // below that value. Example: 0x010203 becomes 00000000010203.
            string hex = nfcUid.ToString("X14");
            // The ROM name is lowercased with the invariant culture, so "SF2" and "sf2" produce
            // the same field. Score and totalPlays are printed as plain integers with no grouping
            // separators.
            return $"{hex},{clean},{gameRom.ToLowerInvariant()},{score},{totalPlays}";
        }

        // =========================================================================
        //  SNK NEO-GEO MVS 2KB MEMORY CARD FORMATTING COMPATIBLE WITH THE 3-BOARD
        //  & NATIVE JAMMA KEYMASTER HIGH-SCORE TABLE PARSER
        // =========================================================================

        /// <summary>
        /// Formats a blank SNK Neo-Geo JEIDA / Candy Cab 2KB (2048-byte) memory card.
        /// Contains 'NEO-GEO' serial signature + padded ASCII Keymaster/JamBeat owner profile.
        /// </summary>
        public static byte[] FormatBlankSnkMemoryCard2KB(string ownerName = "DYNAMO-MVS")
        {
            // Starts as 2048 zero bytes, and only the signature and the 16-byte name field are
            // filled in. Every other offset stays 0, including 10–15 and everything from 32 up.
            byte[] sram = new byte[2048];

            // Byte 0..1: 0x80, 0x4E ('N')
            // Byte 2..3: 0x45, 0x4F ('E', 'O')
            byte[] signature = { 0x80, 0x4E, 0x45, 0x4F, 0x2D, 0x47, 0x45, 0x4F, 0x00, 0x10 }; // "\x80NEO-GEO\0\x10"
            // Copies the 10 signature bytes to offsets 0–9. IsValidSnkMemoryCard checks only the
            // first four of these, so those four must stay identical in both methods, or freshly
            // formatted cards stop validating.
            signature.CopyTo(sram.AsSpan(0, signature.Length));

            // Byte 16..31: Padded ASCII Owner Name
            string paddedName = ownerName.PadRight(16, ' ').Substring(0, 16);
            // Pads the name with spaces to 16 characters and then cuts it to 16. "DYNAMO-MVS"
            // gains six trailing spaces; a 20-character name loses its last four. Encoding.ASCII
            // writes any non-ASCII character as '?', and the bytes land at offsets 16–31. A null
            // ownerName throws at PadRight.
            System.Text.Encoding.ASCII.GetBytes(paddedName).CopyTo(sram.AsSpan(16, 16));

            // The caller owns the new array. It uses the plain 2048-byte layout; passing it to
            // ConvertSnk2KBToMameMemcard with oddByteInterleaved set to true yields the 4096-byte
            // form.
            return sram;
        }

        /// <summary>
        /// Validates if a 2KB SNK SRAM image contains valid 'NEO-GEO' serial signatures.
        /// Works seamlessly with both regular 2048-byte sequential SRAM and 4096-byte Odd-Byte Interleaved MAME SRAM!
        /// </summary>
        public static bool IsValidSnkMemoryCard(ReadOnlySpan<byte> cardData)
        {
            // The length selects the layout. A 2048-byte card is read in place, a 4096-byte card
            // is read at odd offsets, and any other length is rejected. Only the first four
            // signature bytes are compared; the rest of the signature, the name field and the data
            // are never inspected, so a card passes whenever those four bytes match.
            if (cardData.Length == 2048)
            {
                // Standard SNK JEIDA 2KB layout
                return cardData[0] == 0x80 && cardData[1] == 0x4E && cardData[2] == 0x45 && cardData[3] == 0x4F;
            }
            else if (cardData.Length == 4096)
            {
                // MAME Native Odd-Byte Sync Byte Interleaved Layout
                return cardData[1] == 0x80 && cardData[3] == 0x4E && cardData[5] == 0x45 && cardData[7] == 0x4F;
            }
            // Any length other than 2048 or 4096, including an empty span, returns false without
            // reading a byte.
            return false;
        }

        /// <summary>
        /// Converts a standard SNK Neo-Geo 2KB (2048-byte) SRAM snapshot into Candy Cab MAME native 4KB (4096-byte) odd-byte interleaved format,
        /// padding even bytes with 0xFF sync markers (allowing users to import standard `.neo` or `.NGP` memory cards into
        /// optical/NFC MAME Candy Cab bridges, or vice versa).
        /// </summary>
        public static byte[] ConvertSnk2KBToMameMemcard(ReadOnlySpan<byte> sram2KB, bool oddByteInterleaved = false)
        {
            // Accepts only 2048-byte input. A 4096-byte image, or any other size, throws
            // ArgumentException before anything is allocated, so an image that is already
            // interleaved cannot be interleaved twice.
            if (sram2KB.Length != 2048) throw new ArgumentException("Expected 2048-byte SNK JEIDA SRAM image.");

            // With the default of false, the bytes come back unchanged, so a one-argument call
            // does no conversion at all. Producing the 4096-byte layout requires passing true.
            if (!oddByteInterleaved)
            {
                // ToArray copies the span into a new array, so the result does not share storage
                // with the caller's source.
                return sram2KB.ToArray();
            }

            // Twice the source size: each input byte becomes one filler byte plus one data byte.
            byte[] mameImg = new byte[4096];
            // Visits each source offset once. Iteration i writes only offsets 2i and 2i+1, which
            // no other iteration touches, so the loop order does not matter.
            for (int i = 0; i < 2048; i++)
            {
                // Even offsets get 0xFF. ExtractSnk2KBFromMameMemcard skips these bytes, so their
                // value never reaches the recovered data.
                mameImg[i * 2] = 0xFF;       // Even byte (Sync Byte)
                // Source byte i goes to offset 2i+1, so source offsets 0–3 land at 1, 3, 5 and 7.
                // Those are exactly the offsets IsValidSnkMemoryCard checks for a 4096-byte image.
                // Examples: source[3] ends at mameImg[7], and source[2047] at mameImg[4095].
                mameImg[i * 2 + 1] = sram2KB[i]; // Odd byte (Data)
            }
            // Extracting this image gives back the original 2048 bytes, so converting and then
            // extracting loses nothing.
            return mameImg;
        }

        /// <summary>
        /// Extracts standard 2048-byte SNK SRAM from either native 2048-byte or Candy Cab 4096-byte MAME interleaved memory card files.
        /// </summary>
        public static byte[] ExtractSnk2KBFromMameMemcard(ReadOnlySpan<byte> mameImg)
        {
            // A 2048-byte input is taken as already plain and returned as a copy, with no
            // signature check.
            if (mameImg.Length == 2048) return mameImg.ToArray();
            // A 4096-byte input is assumed to be interleaved. Nothing verifies that the even bytes
            // hold 0xFF or that a signature is present, so a caller that needs either check should
            // run IsValidSnkMemoryCard first.
            if (mameImg.Length == 4096)
            {
                // The result is always 2048 bytes, the inverse of the 4096-byte conversion.
                byte[] sram = new byte[2048];
                // Iteration i reads offset 2i+1, so i = 2047 reads offset 4095, the last byte. The
                // loop never reads past the buffer.
                for (int i = 0; i < 2048; i++)
                {
                    // Keeps the odd-offset data and drops the even filler bytes. For example,
                    // mameImg[1] becomes sram[0] and mameImg[7] becomes sram[3].
                    sram[i] = mameImg[i * 2 + 1];
                }
                // A new array is returned, and the input span is left unmodified.
                return sram;
            }
            // Reached for every length other than 2048 and 4096, including empty input. Unlike
            // IsValidSnkMemoryCard, which returns false for a bad size, this method throws.
            throw new ArgumentException("Unsupported MAME Neo-Geo memcard length.");
        }
    }
}
