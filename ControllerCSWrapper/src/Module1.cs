internal partial class Module1 {
    /// <summary>
    /// Each nl overload picks its string conversion by the native block type; this Block32B version
    /// forwards to nh, and the Block32A version below forwards to nf, so callers only ever call nl.
    /// </summary>
    internal static unsafe string nl(std.Block32B* nativeString) {
        return nh(nativeString);
    }
    internal static unsafe string nl(std.Block32A* nativeString) {
        return nf(nativeString);
    }
    /// <summary>
    /// The U1 marshalling returns the bool as a single byte to the native caller. This attribute is
    /// repeated on every bool-returning method here.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool ParseJobExecuteResult(std.Block32B* sJsonString, void** result) {
        string jsonString = nl(sJsonString);
        System.IntPtr parsed;
        // On a failed parse the method returns false before touching *result, so the caller's
        // pointer keeps whatever it held and must not be read when false comes back.
        if (!SCJsonParser.JobExecuteResultParser.Parse(jsonString, out parsed)) {
            return false;
        }
        *result = parsed.ToPointer();
        return true;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool CreateJsonFile(std.Block32B* sJsonString, std.Block32B* sJsonFile) {
        string jsonString = nl(sJsonString);
        string jsonFile = nl(sJsonFile);
        // Both native strings are converted first, then the JSON text and the target file path go
        // to the writer, whose success flag is returned unchanged.
        return SCJsonParser.CreateJsonFile.Execute(jsonString, jsonFile);
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool ParseUserSettings(std.Block32B* sJsonString, UserSettingsInfo* settingsInfo) {
        SCJsonParser.UserSettingsParser parser = new SCJsonParser.UserSettingsParser();
        string jsonString = nl(sJsonString);
        if (parser == null) {
            return false;
        }
        // A parse failure returns false and leaves *settingsInfo unwritten.
        if (!parser.Parse(jsonString)) {
            return false;
        }
        // EventInfo is cast to the user-settings event type. If it holds any other event type, the
        // cast throws InvalidCastException rather than returning false. The payload and the
        // caller's struct pointer are then passed to qn.
        qn(((SCJsonParser.Event<SCJsonParser.UserSettingsPayload>)parser.EventInfo).Payload, settingsInfo);
        return true;
    }
    internal static unsafe void SetComponentFileName(std.Block32B* sComponentFileName) {
        SCSettings.UserSettings.SetComponentFileName(nl(sComponentFileName));
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool IsAnotherInstanceRunning() {
        // The lookup matches every process with the current process's name, and that includes this
        // process. With two instances running the array length is 2, so the result is true; a lone
        // instance gives 1 and false.
        return System.Diagnostics.Process.GetProcessesByName(System.Diagnostics.Process.GetCurrentProcess().ProcessName).Length > 1;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool IsPortInUse(int iPortNumber) {
        System.Net.IPEndPoint[] listeners = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();
        for (int index = 0; index < listeners.Length; index++) {
            if (listeners[index].Port == iPortNumber) {
                return true;
            }
        }
        return false;
    }
    internal static unsafe void SetCultureInfo(std.Block32B* sCultureInfo) {
        SCSettings.CultureSettings.SetCultureInfo(nl(sCultureInfo));
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool SetLicenseFile(std.Block32B* sLicenseFile) {
        return SCSettings.UserSettings.SetLicenseFile(nl(sLicenseFile));
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool RemoveJobWorkDirectory(std.Block32B* workDir) {
        return SCSettings.UserSettings.RemoveJobWorkDirectory(nl(workDir));
    }
    internal static int GetComponentTimeout() {
        return SCSettings.UserSettings.GetComponentTimeout();
    }
    internal static void InitializeUserSettings(ControllerCSWrapper.AppType eAppType) {
        // The enum is passed as its underlying int value.
        SCSettings.UserSettings.Initialize((int)eAppType);
    }
    internal static unsafe void LaunchSettingUtil(std.Block32B* sAdditionalArgument, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bWaitForExit) {
        SCSettings.UserSettings.LaunchSettingUtil(nl(sAdditionalArgument), bWaitForExit);
    }
    internal static unsafe void ChangeLogFilePath(std.Block32B* sLogFilePath) {
        SCSettings.SCLogger.GetInstance().ChangeLogFilePath(nl(sLogFilePath));
    }
    internal static unsafe void LogError(std.Block32B* sText) {
        SCSettings.SCLogger.GetInstance().Error(nl(sText));
    }
    internal static unsafe void LogWarn(std.Block32B* sText) {
        SCSettings.SCLogger.GetInstance().Warn(nl(sText));
    }
    internal static unsafe void LogInfo(std.Block32B* sText) {
        SCSettings.SCLogger.GetInstance().Info(nl(sText));
    }
    internal static unsafe void LogDebug(std.Block32B* sText) {
        SCSettings.SCLogger.GetInstance().Debug(nl(sText));
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsAutoDeleteWorkFolder(int* iDays) {
        bool autoDelete = SCSettings.UserSettings.IsAutoDeleteWorkFolder();
        // *iDays is written only when auto-delete is on. When it is off, the caller's variable
        // keeps its previous value, so the day count is meaningful only when true is returned.
        if (autoDelete) {
            *iDays = SCSettings.UserSettings.GetAutoDeleteWorkFolderDays();
        }
        return autoDelete;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool ClearUserSettingsFromSU() {
        SCSettings.UserSettings.ClearUserSettingsFromSU();
        // True is returned unconditionally once the clear call returns; only an exception would
        // keep it from reaching this line.
        return true;
    }
}
