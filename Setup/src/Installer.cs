/*
 * Runs as a per-user installer, uninstaller and cleanup helper, and Main picks the mode from the
 * command-line arguments. Install first calls Stop on any running copy. It then unpacks the
 * embedded resources through Extract, copies this executable in as Uninstall.exe, and adds
 * shortcuts and an uninstall registry entry. Uninstalling copies this executable to the temp
 * folder and relaunches it with --cleanup, so that Remove can delete files the starting process
 * may still be running from. The static isolated flag, set only by the test modes, limits Install
 * and Remove to the given folder and skips processes, shortcuts and the registry.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

static class Installer {
  private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\WaterBreakKit";
  /// <summary>
  /// Computed once when the type loads, so an existing install reached through a link is named by
  /// its real folder; the --cleanup guard compares against this exact value.
  /// </summary>
  private static readonly string DefaultTarget = ResolveDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "WaterBreakKit"));
  private static readonly string Menu = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "Water Break Kit");
  private static readonly string DesktopLink = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Water Break Kit.lnk");
  /// <summary>
  /// Set only by --test-install and --test-remove, before Install or Remove runs.
  /// </summary>
  private static bool isolated;

  [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
  private static extern uint GetFinalPathNameByHandle(SafeFileHandle file, StringBuilder path, uint size, uint flags);

  /// <summary>
  /// Returns the real folder of an installed executable by asking Windows for the final path of an
  /// open handle; with no executable present, or on any failure, the given directory comes back
  /// unchanged.
  /// </summary>
  private static string ResolveDirectory(string directory) {
    string executable = Path.Combine(directory, "WaterBreakKit.exe");
    if (!File.Exists(executable)) return directory;
    using (var file = File.Open(executable, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)) {
      var buffer = new StringBuilder(32768);
      uint length = GetFinalPathNameByHandle(file.SafeFileHandle, buffer, (uint)buffer.Capacity, 0);
      // A result of 0 means the call failed, and a result at or above the capacity is the buffer
      // size that would be needed; both fall back to the input directory.
      if (length > 0 && length < buffer.Capacity) {
        string path = buffer.ToString();
        // For example, \\?\C:\Apps\Kit\WaterBreakKit.exe becomes C:\Apps\Kit\WaterBreakKit.exe,
        // and its directory C:\Apps\Kit is returned.
        if (path.StartsWith(@"\\?\")) path = path.Substring(4);
        return Path.GetDirectoryName(path);
      }
      return directory;
    }
  }

  [STAThread]
  private static int Main(string[] args) {
    Application.EnableVisualStyles();
    try {
      // The cleanup helper deletes only the default install folder; any other path throws, shows
      // the error box and returns 1.
      if (args.Length >= 2 && args[0] == "--cleanup") {
        string target = Path.GetFullPath(args[1]);
        if (!string.Equals(target, DefaultTarget, StringComparison.OrdinalIgnoreCase)) {
          throw new InvalidOperationException("Unexpected uninstall location.");
        }
        // The pause gives the process that launched this helper time to exit, because Remove
        // deletes Uninstall.exe and that process may be running from it.
        System.Threading.Thread.Sleep(1300);
        Remove(target);
        return 0;
      }
      if (args.Length > 0 && args[0] == "/uninstall") {
        bool quiet = Array.IndexOf(args, "/quiet") >= 0;
        if (!quiet && MessageBox.Show("Uninstall Water Break? Your preferences will be kept.", "Water Break Kit", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return 0;
        Stop(DefaultTarget);
        // A fresh GUID per run keeps the helper name from colliding with a helper that is still
        // running.
        string helper = Path.Combine(Path.GetTempPath(), "WaterBreak-uninstall-" + Guid.NewGuid().ToString("N") + ".exe");
        File.Copy(Application.ExecutablePath, helper);
        Process.Start(new ProcessStartInfo(helper, "--cleanup \"" + DefaultTarget + "\"") { UseShellExecute = false });
        return 0;
      }
      if (args.Length >= 2 && args[0] == "--test-install") {
        isolated = true;
        Install(Path.GetFullPath(args[1]), false);
        return 0;
      }
      // Quiet install matches only when /quiet is the sole argument, so "/uninstall /quiet" is
      // handled by the uninstall branch above.
      if (args.Length == 1 && args[0] == "/quiet") {
        Install(DefaultTarget, false);
        return 0;
      }
      if (args.Length >= 2 && args[0] == "--test-remove") {
        isolated = true;
        string target = Path.GetFullPath(args[1]);
        // The marker file is written only by a test install, so this mode refuses any folder a
        // test install did not create.
        if (!File.Exists(Path.Combine(target, ".waterbreak-test"))) {
          throw new InvalidOperationException("Not a Water Break test installation.");
        }
        Remove(target);
        return 0;
      }
      using (var form = new Form()) {
        form.Text = "Install Water Break";
        form.ClientSize = new Size(430, 290);
        form.FormBorderStyle = FormBorderStyle.FixedDialog;
        form.MaximizeBox = false;
        form.StartPosition = FormStartPosition.CenterScreen;
        form.BackColor = Color.FromArgb(255, 253, 248);
        form.Font = new Font("Segoe UI", 10F);
        form.AutoScaleMode = AutoScaleMode.Dpi;
        form.Controls.Add(new Label { Text = "Water Break Kit", Font = new Font("Segoe UI", 24F, FontStyle.Bold), Location = new Point(24, 20), Size = new Size(380, 50) });
        form.Controls.Add(new Label { Text = "A quiet place for your next sip.\nInstalls for your Windows account. No admin needed.", Location = new Point(26, 84), Size = new Size(380, 55) });
        var desktop = new CheckBox { Text = "Add a desktop shortcut", Location = new Point(26, 157), AutoSize = true };
        form.Controls.Add(desktop);
        var install = new Button { Text = "Install Water Break", Location = new Point(24, 213), Size = new Size(380, 46), BackColor = Color.FromArgb(226, 241, 246), FlatStyle = FlatStyle.Flat };
        form.Controls.Add(install); form.AcceptButton = install;
        // Errors are caught here, not by the outer handler, so the dialog stays open and the
        // button is enabled again for a retry.
        install.Click += delegate {
          install.Enabled = false;
          try {
            Install(DefaultTarget, desktop.Checked);
            Process.Start(Path.Combine(DefaultTarget, "WaterBreakKit.exe"));
            form.Close();
          } catch (Exception error) {
            install.Enabled = true;
            MessageBox.Show(error.Message, "Installation could not finish", MessageBoxButtons.OK, MessageBoxIcon.Error);
          }
        };
        Application.Run(form);
      }
      return 0;
    } catch (Exception error) {
      MessageBox.Show(error.Message, "Water Break Setup", MessageBoxButtons.OK, MessageBoxIcon.Error);
      return 1;
    }
  }

  private static void Extract(string resource, string target) {
    // Writing to a side file first means an existing target is swapped only after the new content
    // has been fully copied and flushed to disk.
    string temporary = target + ".new";
    using (Stream input = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
    using (var output = new FileStream(temporary, FileMode.Create, FileAccess.Write)) { input.CopyTo(output); output.Flush(true); }
    if (File.Exists(target)) File.Replace(temporary, target, null); else File.Move(temporary, target);
  }

  private static void Install(string target, bool desktop) {
    if (!isolated) Stop(target);
    Directory.CreateDirectory(target);
    Extract("app", Path.Combine(target, "WaterBreakKit.exe"));
    Extract("config", Path.Combine(target, "WaterBreakKit.exe.config"));
    Extract("license", Path.Combine(target, "LICENSE.txt"));
    Extract("notices", Path.Combine(target, "THIRD-PARTY-NOTICES.txt"));
    // Resolving after extraction means the shortcuts and registry entry point at the real folder
    // the executable landed in.
    if (!isolated) target = ResolveDirectory(target);
    string uninstaller = Path.Combine(target, "Uninstall.exe");
    // When setup already runs as Uninstall.exe in this folder, copying the file onto itself is
    // skipped.
    if (!string.Equals(Application.ExecutablePath, uninstaller, StringComparison.OrdinalIgnoreCase))
      File.Copy(Application.ExecutablePath, uninstaller, true);
    // Test installs end here with only the marker file, which --test-remove requires.
    if (isolated) { File.WriteAllText(Path.Combine(target, ".waterbreak-test"), "Integration test"); return; }
    Directory.CreateDirectory(Menu);
    Shortcut(Path.Combine(Menu, "Water Break Kit.lnk"), Path.Combine(target, "WaterBreakKit.exe"), "");
    Shortcut(Path.Combine(Menu, "Uninstall Water Break Kit.lnk"), uninstaller, "/uninstall");
    if (desktop) Shortcut(DesktopLink, Path.Combine(target, "WaterBreakKit.exe"), "");
    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(UninstallKey)) {
      key.SetValue("DisplayName", "Water Break Kit"); key.SetValue("DisplayVersion", "2.0.0");
      key.SetValue("Publisher", "Water Break contributors"); key.SetValue("InstallLocation", target);
      key.SetValue("DisplayIcon", Path.Combine(target, "WaterBreakKit.exe"));
      // This command reaches the /uninstall branch of Main.
      key.SetValue("UninstallString", "\"" + uninstaller + "\" /uninstall");
      // Integer values are stored as DWORDs.
      key.SetValue("NoModify", 1); key.SetValue("NoRepair", 1);
    }
  }

  private static void Shortcut(string path, string target, string args) {
    // The shortcut object is driven through late-bound COM calls on the Windows Script Host shell,
    // so no interop assembly is needed.
    Type type = Type.GetTypeFromProgID("WScript.Shell");
    object shell = Activator.CreateInstance(type);
    object shortcut = type.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { path });
    Type shortcutType = shortcut.GetType();
    shortcutType.InvokeMember("TargetPath", BindingFlags.SetProperty, null, shortcut, new object[] { target });
    shortcutType.InvokeMember("Arguments", BindingFlags.SetProperty, null, shortcut, new object[] { args });
    shortcutType.InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, shortcut, new object[] { Path.GetDirectoryName(target) });
    shortcutType.InvokeMember("Save", BindingFlags.InvokeMethod, null, shortcut, null);
    // Both COM objects are released at once rather than waiting for the finalizer.
    Marshal.FinalReleaseComObject(shortcut); Marshal.FinalReleaseComObject(shell);
  }

  private static void Stop(string target) {
    string exe = Path.Combine(target, "WaterBreakKit.exe");
    if (!File.Exists(exe)) return;
    // The installed app is first asked to quit itself with --quit, and setup waits up to five
    // seconds for that request to finish.
    using (Process request = Process.Start(new ProcessStartInfo(exe, "--quit") { UseShellExecute = false, CreateNoWindow = true })) request.WaitForExit(5000);
    foreach (Process process in Process.GetProcessesByName("WaterBreakKit")) {
      using (process) {
        // A process whose module path can't be read raises Win32Exception, and one that has
        // already exited raises InvalidOperationException; both are skipped. A
        // matching process still alive after seven seconds throws IOException, and its message is
        // shown to the user.
        try {
          if (string.Equals(process.MainModule.FileName, exe, StringComparison.OrdinalIgnoreCase) && !process.WaitForExit(7000))
            throw new IOException("Please quit Water Break and try again.");
        } catch (Win32Exception) { } catch (InvalidOperationException) { }
      }
    }
  }

  private static void Remove(string target) {
    if (!isolated) {
      Stop(target);
      // The WaterBreakKit value under the per-user Run key is deleted if present, and a missing
      // key or value is ignored.
      using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true)) if (key != null) key.DeleteValue("WaterBreakKit", false);
      Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false);
      foreach (string path in new[] { Path.Combine(Menu, "Water Break Kit.lnk"), Path.Combine(Menu, "Uninstall Water Break Kit.lnk"), DesktopLink })
        if (File.Exists(path)) File.Delete(path);
      // The Start menu folder is deleted only when nothing else is left in it.
      if (Directory.Exists(Menu) && Directory.GetFileSystemEntries(Menu).Length == 0) Directory.Delete(Menu);
    }
    // Only files the installer itself creates are deleted, so anything else in the folder stays.
    foreach (string file in new[] { "WaterBreakKit.exe", "WaterBreakKit.exe.config", "LICENSE.txt", "THIRD-PARTY-NOTICES.txt", "Uninstall.exe", ".waterbreak-test" }) {
      string path = Path.Combine(target, file);
      if (File.Exists(path)) File.Delete(path);
    }
    // The install folder goes only once it is empty, so leftover files keep it in place.
    if (Directory.Exists(target) && Directory.GetFileSystemEntries(target).Length == 0) Directory.Delete(target);
  }
}
