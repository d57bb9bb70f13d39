# Stand-in for Windows' CIM/WMI service and Storage module: answers from the JSON file of instances named by $env:CIM_REPOSITORY.
function Get-CimInstance {
    [CmdletBinding()]
    param([Parameter(Position = 0)][string]$ClassName)
    if ($env:CIM_REPOSITORY) {
        foreach ($instance in (Get-Content -Raw $env:CIM_REPOSITORY | ConvertFrom-Json).$ClassName) { $instance }
    }
}

function Get-PhysicalDisk {
    [CmdletBinding()]
    param()
    Get-CimInstance MSFT_PhysicalDisk
}
