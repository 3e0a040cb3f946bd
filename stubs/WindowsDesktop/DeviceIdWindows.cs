// Stand-in for the DeviceId.Windows package: the Windows part of a device id, added on Windows only.
using Microsoft.Win32;

namespace DeviceId
{
    public class WindowsDeviceIdBuilder
    {
        internal WindowsDeviceIdBuilder(DeviceIdBuilder baseBuilder) => BaseBuilder = baseBuilder;

        public DeviceIdBuilder BaseBuilder { get; }
    }

    public static class WindowsDeviceIdBuilderExtensions
    {
        public static DeviceIdBuilder OnWindows(this DeviceIdBuilder builder, Action<WindowsDeviceIdBuilder> windowsBuilder)
        {
            if (OperatingSystem.IsWindows())
            {
                windowsBuilder(new WindowsDeviceIdBuilder(builder));
            }
            return builder;
        }

        public static WindowsDeviceIdBuilder AddWindowsDeviceId(this WindowsDeviceIdBuilder builder)
        {
            builder.BaseBuilder.AddComponent("WindowsDeviceId", new RegistryValue());
            return builder;
        }

        private class RegistryValue : IDeviceIdComponent
        {
            public string GetValue() => OperatingSystem.IsWindows()
                ? Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\SQMClient", "MachineId", null)?.ToString()
                : null;
        }
    }
}
