/*
 * Sends rumble and light-bar output to a HID gamepad. Send reads report sizes from the device's
 * JSON capabilities. For output sizes 1–64 it writes a raw report through ExecuteCommand or an
 * injected writer; otherwise it falls back to SetMotorSpeedsAndLightBarColor. The first raw report
 * to a device carries setup flags, and that device id is remembered until Forget.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;

/// <summary>Native PlayStation output reports.</summary>
public sealed class RashDualSenseOutput
{
    [System.Serializable]
    public sealed class Descriptor
    {
        public int vendorId, productId, inputReportSize, outputReportSize;
    }

    /// <summary>
    /// An 8-byte command header comes first and the report payload starts at offset 8; explicit
    /// offsets pin each byte in place.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 72)]
    public struct UsbReport : IInputDeviceCommandInfo
    {
        [FieldOffset(0)] public InputDeviceCommand Header;
        [FieldOffset(8)] public byte ReportId;
        [FieldOffset(9)] public byte MotorFlags;
        [FieldOffset(10)] public byte ColorFlags;
        [FieldOffset(11)] public byte High;
        [FieldOffset(12)] public byte Low;
        [FieldOffset(47)] public byte SetupFlags;
        [FieldOffset(50)] public byte LightSetup;
        [FieldOffset(53)] public byte Red;
        [FieldOffset(54)] public byte Green;
        [FieldOffset(55)] public byte Blue;
        public UnityEngine.InputSystem.Utilities.FourCC typeStatic =>
            new UnityEngine.InputSystem.Utilities.FourCC('H', 'I', 'D', 'O');
        public static UsbReport Create(int size, float low, float high, Color color, bool initialize)
        {
            var color32 = (Color32)color;
            return new UsbReport
            {
                Header = new InputDeviceCommand(
                    new UnityEngine.InputSystem.Utilities.FourCC('H', 'I', 'D', 'O'), 8 + Mathf.Clamp(size, 48, 64)),
                ReportId = 2, MotorFlags = 3, ColorFlags = 4,
                Low = (byte)Mathf.RoundToInt(Mathf.Clamp01(low) * 255f),
                High = (byte)Mathf.RoundToInt(Mathf.Clamp01(high) * 255f),
                SetupFlags = (byte)(initialize ? 2 : 0), LightSetup = (byte)(initialize ? 2 : 0),
                Red = color32.r, Green = color32.g, Blue = color32.b
            };
        }
    }

    readonly System.Func<UnityEngine.InputSystem.DualShock.DualSenseGamepadHID, UsbReport, long> writer;
    int initializedDevice = -1;
    public RashDualSenseOutput(System.Func<UnityEngine.InputSystem.DualShock.DualSenseGamepadHID, UsbReport, long> reportWriter = null)
    {
        writer = reportWriter;
    }
    public bool Send(UnityEngine.InputSystem.DualShock.DualSenseGamepadHID pad, float low, float high, Color color)
    {
        Descriptor d = null;
        // Malformed capabilities JSON throws ArgumentException; it is treated as no descriptor,
        // which uses the fallback.
        try { d = JsonUtility.FromJson<Descriptor>(pad.description.capabilities); }
        catch (System.ArgumentException) { }
        if (d == null || d.outputReportSize <= 0 || d.outputReportSize > 64)
            return pad.SetMotorSpeedsAndLightBarColor(low, high, color);
        return SendUsb(pad, d.outputReportSize, low, high, color);
    }

    public bool SendUsb(UnityEngine.InputSystem.DualShock.DualSenseGamepadHID pad, int reportSize, float low, float high, Color color)
    {
        // Only one device id is remembered, so alternating between pads sends setup flags again
        // each time.
        bool init = initializedDevice != pad.deviceId;
        var report = UsbReport.Create(reportSize, low, high, color, init);
        bool ok = (writer != null ? writer(pad, report) : pad.ExecuteCommand(ref report)) >= 0;
        // A successful setup report returns false so the caller treats this pulse as not yet
        // delivered.
        if (ok && init)
        {
            initializedDevice = pad.deviceId;
            Debug.Log("RASH_DUALSENSE_USB_READY: " + pad.displayName + ", output bytes " + reportSize);
            return false; // deliver real pulses on the next event
        }
        return ok;
    }

    public void Forget() => initializedDevice = -1;
}
