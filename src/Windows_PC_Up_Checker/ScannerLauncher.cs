/*
 * Runs a hardware survey by writing an embedded PowerShell script to a temp file, running it
 * hidden with the executable's folder as working directory, and waiting for it to exit. The script
 * gathers CPU, RAM, GPU, disk, board, display and software details, copies them to the clipboard
 * as JSON, and writes a config.js holding a key read from a local .env file. Afterwards the temp
 * script is deleted and a message box tells the user to paste the data into the web page; an
 * exception shows an error box instead.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;

class ScannerLauncher {
    /// <summary>
    /// Windows Forms expects a single-threaded apartment on the thread that shows the message
    /// boxes.
    /// </summary>
    [STAThread]
    static void Main() {
        // Inside the script, $PWD is the folder set as WorkingDirectory below. The key line is
        // split on '=', and the second piece loses any '#' comment, spaces and quotes, so
        // GEMINI_API_KEY="abc" # note becomes abc. Missing values fall back to defaults such as
        // 1920x1080 at 60 Hz, 'DDR4' for unmatched memory types, and one placeholder disk. A VRAM
        // reading of 4 GiB or less is replaced from the registry when one is found; 8589934592
        // bytes then rounds to 8 GB.
        string psScript = @"
$finalKey = """"
try {
    $envPath = Join-Path $PWD "".env""
    if (Test-Path $envPath) {
        $parts = (Get-Content $envPath | Where-Object { $_ -match ""GEMINI_API_KEY"" }) -split ""=""
        if ($parts.Count -ge 2) { $finalKey = $parts[1].Split(""#"")[0].Trim().Trim(""' "").Trim('""') }
    }
} catch {}

function Get-HardwareInfo {
    param($CimClass, $FallbackCmd)
    try {
        $info = Get-CimInstance $CimClass -ErrorAction SilentlyContinue | Select-Object -First 1
        if ($null -eq $info -and $null -ne $FallbackCmd) { $info = Invoke-Expression $FallbackCmd -ErrorAction SilentlyContinue | Select-Object -First 1 }
        return $info
    } catch { return $null }
}

$cpu = Get-HardwareInfo ""Win32_Processor""
$mem = @(Get-CimInstance Win32_PhysicalMemory -ErrorAction SilentlyContinue)
$gpu = Get-HardwareInfo ""Win32_VideoController""
$board = Get-HardwareInfo ""Win32_BaseBoard"" ""Get-CimInstance Win32_ComputerSystemProduct""
$os = Get-HardwareInfo ""Win32_OperatingSystem""
$sysInfo = Get-HardwareInfo ""Win32_ComputerSystem""

$disks = @(Get-CimInstance Win32_DiskDrive -ErrorAction SilentlyContinue)
if ($disks.Count -eq 0) { try { $disks = @(Get-PhysicalDisk -ErrorAction SilentlyContinue | Select-Object @{n='Model';e={$_.FriendlyName}}, @{n='Size';e={$_.Size}}, @{n='InterfaceType';e={$_.BusType}}) } catch {} }

$vramBytes = if($gpu.AdapterRAM){ [uint64]$gpu.AdapterRAM } else { 0 }
if ($vramBytes -eq 4294967295 -or $vramBytes -le 4294967296) {
    try {
        $regPath = ""HKLM:\SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}\000*""
        $regVram = Get-ItemProperty $regPath -ErrorAction SilentlyContinue | Where-Object { $_.'HardwareInformation.MemorySize' } | Select-Object -ExpandProperty HardwareInformation.MemorySize -First 1
        if ($regVram) { $vramBytes = [uint64]$regVram }
    } catch {}
}
$vramGB = [Math]::Round($vramBytes / 1GB)

$specHash = @{
    ScanTime = Get-Date -Format ""yyyy-MM-dd HH:mm:ss""
    CPU = @{ Model = if($cpu.Name){$cpu.Name.ToString().Trim()}else{""Unknown CPU""}; Cores = if($cpu.NumberOfCores){$cpu.NumberOfCores}else{0}; Threads = if($cpu.NumberOfLogicalProcessors){$cpu.NumberOfLogicalProcessors}else{0} }
    RAM = @{ TotalGB = if($mem){ [Math]::Round(($mem | Measure-Object -Property Capacity -Sum).Sum / 1GB) } else { [Math]::Round($sysInfo.TotalPhysicalMemory / 1GB) }; Type = switch($mem[0].SMBIOSMemoryType){ 20{""DDR""} 21{""DDR2""} 24{""DDR3""} 34{""DDR5""} default{""DDR4""} }; Speed = if($mem){$mem[0].Speed}else{0}; SlotsUsed = if($mem){$mem.Count}else{1}; TotalSlots = try { (Get-CimInstance Win32_PhysicalMemoryArray -ErrorAction SilentlyContinue).MemoryDevices[0] } catch { 2 } }
    GPU = @{ Model = if($gpu.Name){$gpu.Name}else{""Standard Display Adapter""}; VRAM_GB = $vramGB; DriverVersion = if($gpu.DriverVersion){$gpu.DriverVersion}else{""Unknown""} }
    Disk = @(if($disks){ @($disks | ForEach-Object { @{ Model = if($_.Model){$_.Model}else{$_.FriendlyName}; SizeGB = [Math]::Round($_.Size / 1GB, 0); Health = ""OK""; BusType = if($_.InterfaceType){$_.InterfaceType}else{$_.BusType} } }) } else { @(@{Model=""Primary Storage""; SizeGB=0; Health=""OK""; BusType=""SSD""}) })
    Motherboard = @{ Manufacturer = if($board.Manufacturer){$board.Manufacturer}else{$sysInfo.Manufacturer}; Model = if($board.Product){$board.Product}else{if($board.Name){$board.Name}else{""Generic MB""}} }
    System = @{ Manufacturer = if($sysInfo.Manufacturer){$sysInfo.Manufacturer}else{""Unknown""}; Model = if($sysInfo.Model){$sysInfo.Model}else{""Unknown""} }
    Display = @{ Width = if($gpu.CurrentHorizontalResolution){$gpu.CurrentHorizontalResolution}else{1920}; Height = if($gpu.CurrentVerticalResolution){$gpu.CurrentVerticalResolution}else{1080}; RefreshRate = if($gpu.CurrentRefreshRate){$gpu.CurrentRefreshRate}else{60} }
    Software = @{ OS = if($os.Caption){$os.Caption}else{""Windows""}; StartupCount = (Get-CimInstance Win32_StartupCommand -ErrorAction SilentlyContinue).Count; TopProcesses = @(Get-Process | Sort-Object WorkingSet64 -Descending -ErrorAction SilentlyContinue | Select-Object -First 5 | ForEach-Object { @{ Name = $_.ProcessName; RAM_MB = [Math]::Round($_.WorkingSet64 / 1MB) } }) }
}

$jsonOut = $specHash | ConvertTo-Json -Depth 10
$jsonOut | Set-Clipboard
try {
    $configText = ""const CONFIG = { GeminiKey: '"" + $finalKey + ""' };""
    [System.IO.File]::WriteAllText((Join-Path $PWD ""config.js""), $configText, [System.Text.Encoding]::UTF8)
} catch {}
";
        // The fixed name in the user's temp folder means each run overwrites the previous script.
        string tempFile = Path.Combine(Path.GetTempPath(), "pcupcheck_scan.ps1");
        try {
            File.WriteAllText(tempFile, psScript, Encoding.UTF8);
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = "powershell.exe";
            // -NoProfile skips profile scripts, and -ExecutionPolicy Bypass lets this unsigned
            // file run for this process only; the quotes keep a temp path with spaces as one
            // argument.
            psi.Arguments = string.Format("-NoProfile -ExecutionPolicy Bypass -File \"{0}\"", tempFile);
            // Makes $PWD the executable's folder, so .env is read from, and config.js written to,
            // the launcher's own folder rather than wherever it was started.
            psi.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            Process p = Process.Start(psi);
            // Blocks until the script finishes, so the clipboard holds the JSON before the message
            // appears; the exit code is not checked.
            p.WaitForExit();
            // Reached only when starting and waiting succeeded; an earlier exception skips the
            // deletion.
            if (File.Exists(tempFile)) File.Delete(tempFile);
            // The Korean text says the spec data was copied to the clipboard and asks the user to
            // paste it on the web page with the paste button or Ctrl+V.
            string msg = "[PC UP CHECK] 시스템 정밀 분석이 완료되었습니다!\n\n" +
                         "1. 내 PC 사양 정보가 클립보드에 자동으로 복사되었습니다.\n" +
                         "2. 웹페이지로 돌아가 '스캔 데이터 붙여넣기' 버튼을 누르거나\n   'Ctrl + V'를 눌러 데이터를 입력해 주세요.\n\n" +
                         "AI가 즉시 최적의 업그레이드 경로 분석을 시작합니다.";
            MessageBox.Show(msg, "PC Up Check - 분석 완료", MessageBoxButtons.OK, MessageBoxIcon.Information);
        } catch (Exception ex) {
            // Catches failures writing the temp file or starting PowerShell; most errors inside
            // the script are absorbed by its own try/catch blocks.
            MessageBox.Show("실행 중 오류 발생: " + ex.Message, "PC Up Check", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
