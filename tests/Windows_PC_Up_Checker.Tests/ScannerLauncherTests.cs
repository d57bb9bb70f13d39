/*
 * Runs the built launcher under mono and checks its results end to end. Launch copies the exe into
 * a fresh temporary folder with a cim.json data file and an optional .env, then starts it with a
 * chosen PATH. It waits for a window whose title matches, reads the clipboard and presses Return
 * to close the box. Each test then checks the config.js written beside the exe and the JSON spec
 * taken from the clipboard.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json.Nodes;
using Xunit;

// One class: all tests share the X clipboard.
public class ScannerLauncherTests {
    /// <summary>
    /// Five levels above the test output folder; src and stubs are both resolved from here.
    /// </summary>
    static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));

    // Runs the built launcher from a new folder, waits for the box whose title matches, reads the clipboard, closes the box.
    static (string Folder, string Clipboard, bool Exited) Launch(string repository, string title, bool withStubs = true, string dotEnv = null) {
        // A new folder per call keeps each run's config.js apart from the others.
        string folder = Directory.CreateTempSubdirectory().FullName, exe = Path.Combine(folder, "Windows_PC_Up_Checker.exe");
        // Copies the Debug net48 build, so the launcher must be built before the tests run.
        File.Copy(Path.Combine(Root, "src/Windows_PC_Up_Checker/bin/Debug/net48/Windows_PC_Up_Checker.exe"), exe);
        File.WriteAllText(Path.Combine(folder, "cim.json"), repository);
        if (dotEnv != null) File.WriteAllText(Path.Combine(folder, ".env"), dotEnv);
        var psi = new ProcessStartInfo("mono", exe);
        string path = Environment.GetEnvironmentVariable("PATH");
        // With stubs, Root/stubs is searched before the dotnet tools folder and the inherited
        // PATH.
        psi.Environment["PATH"] = withStubs ? $"{Root}/stubs:{Environment.GetEnvironmentVariable("HOME")}/.dotnet/tools:{path}" : path;
        psi.Environment["CIM_REPOSITORY"] = Path.Combine(folder, "cim.json");
        using Process launcher = Process.Start(psi);
        try {
            // The timeout caps the wait at 60 seconds. Only the first of several matching ids is
            // used, and if nothing matches, the empty output fails the assert below.
            string window = Run("timeout", $"60 xdotool search --sync --onlyvisible --name \"{title}\"").Split('\n')[0];
            Assert.NotEqual("", window);
            string clipboard = Run("xclip", "-o -selection clipboard");
            Run("xdotool", $"windowfocus --sync {window} key Return");
            // Reports whether the launcher quit within 20 s after the box was dismissed.
            return (folder, clipboard, launcher.WaitForExit(20000));
        } finally {
            // Runs even when an assert throws, so a hung launcher is never left running.
            if (!launcher.HasExited) launcher.Kill();
        }
    }

    static string Run(string file, string arguments) {
        using Process p = Process.Start(new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true });
        // Reading all output before WaitForExit keeps a full pipe from blocking the child.
        string output = p.StandardOutput.ReadToEnd().Trim();
        p.WaitForExit();
        return output;
    }

    [Fact]
    public void ScanPutsSpecOnClipboardAndKeyBesideLauncher() {
        // Sizes are in GiB, rounded: RAM 8 + 16 = 24, disks 500107862016 → 465.8 → 466 and
        // 1000204886016 → 931.5 → 932. The .env line has spaces, quotes and a trailing comment,
        // yet the key is expected bare, and the padded CPU name trimmed.
        var (folder, clipboard, exited) = Launch(@"{
            ""Win32_Processor"": [ { ""Name"": ""  Test CPU  "" } ],
            ""Win32_PhysicalMemory"": [ { ""Capacity"": 8589934592, ""SMBIOSMemoryType"": 34 }, { ""Capacity"": 17179869184, ""SMBIOSMemoryType"": 34 } ],
            ""Win32_VideoController"": [ { ""Name"": ""Test GPU"", ""CurrentHorizontalResolution"": 2560, ""CurrentVerticalResolution"": 1440 } ],
            ""Win32_BaseBoard"": [ { ""Product"": ""B-1"" } ],
            ""Win32_DiskDrive"": [ { ""Model"": ""Disk A"", ""Size"": 500107862016 }, { ""Model"": ""Disk B"", ""Size"": 1000204886016 } ] }", "^PC Up Check - ", dotEnv: "GEMINI_API_KEY = \"some-key\" # comment\n");
        Assert.True(exited);
        Assert.Equal("const CONFIG = { GeminiKey: 'some-key' };", File.ReadAllText(Path.Combine(folder, "config.js")));
        JsonNode spec = JsonNode.Parse(clipboard);
        Assert.Equal("Test CPU", (string)spec["CPU"]["Model"]);
        Assert.Equal(24, (double)spec["RAM"]["TotalGB"]);
        Assert.Equal(2, (int)spec["RAM"]["SlotsUsed"]);
        Assert.Equal("DDR5", (string)spec["RAM"]["Type"]);
        Assert.Equal(2, spec["Disk"].AsArray().Count);
        Assert.Equal("Disk A", (string)spec["Disk"][0]["Model"]);
        Assert.Equal(466, (double)spec["Disk"][0]["SizeGB"]);
        Assert.Equal(932, (double)spec["Disk"][1]["SizeGB"]);
        Assert.Equal("Test GPU", (string)spec["GPU"]["Model"]);
        Assert.Equal(2560, (int)spec["Display"]["Width"]);
        Assert.Equal(1440, (int)spec["Display"]["Height"]);
    }

    [Fact]
    public void ScanFallsBackWithoutKeyAndKeepsOneDiskAsList() {
        // With no processor or baseboard data, the CPU is expected to read "Unknown CPU" and the
        // board to come from the product name. RAM is 17179869184 / 2^30 = 16, and the disk is
        // 512110190592 → 476.9 → 477.
        var (folder, clipboard, _) = Launch(@"{
            ""Win32_ComputerSystemProduct"": [ { ""Name"": ""Product X"" } ],
            ""Win32_ComputerSystem"": [ { ""TotalPhysicalMemory"": 17179869184 } ],
            ""MSFT_PhysicalDisk"": [ { ""FriendlyName"": ""NVMe Disk"", ""Size"": 512110190592, ""BusType"": ""NVMe"" } ] }", "^PC Up Check - ", dotEnv: "OTHER_KEY=x\n");
        Assert.Equal("const CONFIG = { GeminiKey: '' };", File.ReadAllText(Path.Combine(folder, "config.js")));
        JsonNode spec = JsonNode.Parse(clipboard);
        Assert.Equal("Unknown CPU", (string)spec["CPU"]["Model"]);
        Assert.Equal("Product X", (string)spec["Motherboard"]["Model"]);
        Assert.Equal(16, (double)spec["RAM"]["TotalGB"]);
        JsonArray disks = spec["Disk"].AsArray();
        Assert.Single(disks);
        Assert.Equal("NVMe Disk", (string)disks[0]["Model"]);
        Assert.Equal(477, (double)disks[0]["SizeGB"]);
        Assert.Equal("NVMe", (string)disks[0]["BusType"]);
    }

    [Fact]
    public void MissingPowerShellShowsErrorBox() {
        // Without stubs PATH is passed through unchanged; the anchored title matches only a box
        // named exactly "PC Up Check".
        Assert.True(Launch("{}", "^PC Up Check$", withStubs: false).Exited);
    }
}
