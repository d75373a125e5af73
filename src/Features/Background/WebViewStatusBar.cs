/*
 * Turns off the WebView2 status bar in this process by patching pointers in memory. Install finds
 * the import slot for CreateCoreWebView2EnvironmentWithOptions in the loaded Photino.Native
 * library and points it at HookedCreateEnvironment. That hook hands the loader a hand-built COM
 * wrapper around the real completion handler. When the environment completes, the wrapper briefly
 * redirects the environment's controller-creation method so the controller handler is wrapped too,
 * and that wrapper clears the status-bar setting before forwarding. All state lives in static
 * fields, EnsureDelegates must run before any wrapper or vtable is used, and Install takes effect
 * at most once.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace LorsaLio.LocalSound.Features.Background
{
    internal static class WebViewStatusBar
    {
        /// <summary>
        /// Vtable indices are counted in pointer-sized entries; index 3 is the first method after
        /// the three IUnknown entries.
        /// </summary>
        private const int CreateControllerSlot = 3;
        private const int InvokeSlot = 3;
        private const int GetSettingsSlot = 3;
        private const int PutStatusBarEnabledSlot = 10;
        private const int GetCoreWebView2Slot = 25;
        /// <summary>
        /// Import descriptors are 20 bytes each. The value 4 is the PAGE_READWRITE protection flag,
        /// and the two negative values are the COM E_NOINTERFACE and E_POINTER results.
        /// </summary>
        private const int ImportDescriptorSize = 20;
        private const uint PageReadWrite = 4;
        private const int ENoInterface = unchecked((int)0x80004002);
        private const int EPointer = unchecked((int)0x80004003);

        /// <summary>
        /// The wrappers answer QueryInterface only for these four interface IDs.
        /// </summary>
        private static readonly Guid IidIUnknown = new("00000000-0000-0000-C000-000000000046");
        private static readonly Guid IidAgileObject = new("94ea2b94-e9cc-49e0-c0ff-ee64ca8f5b90");
        private static readonly Guid IidEnvironmentCompleted = new("4e8a3389-c9d8-4bd2-b6b5-124fee6cc14d");
        private static readonly Guid IidControllerCompleted = new("6c4819f3-c9b7-4260-8127-c9f5bde7f68c");
        private static readonly object InstallLock = new();

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate int QueryInterfaceDelegate(nint self, nint riid, nint ppv);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate uint AddRefDelegate(nint self);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate uint ReleaseDelegate(nint self);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate int CompletedDelegate(nint self, int errorCode, nint result);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate int CreateEnvironmentDelegate(nint browserExecutableFolder, nint userDataFolder, nint environmentOptions, nint environmentCreatedHandler);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate int CreateControllerDelegate(nint self, nint parentWindow, nint handler);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate int GetComPtrDelegate(nint self, out nint result);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate int PutBoolDelegate(nint self, int value);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool VirtualProtect(nint address, nuint size, uint newProtect, out uint oldProtect);

        /// <summary>
        /// The delegates are kept in static fields because native code holds function pointers made
        /// from them. A delegate collected by the garbage collector would leave those pointers
        /// calling into freed thunks.
        /// </summary>
        private static QueryInterfaceDelegate? _queryInterface;
        private static AddRefDelegate? _addRef;
        private static ReleaseDelegate? _release;
        private static CompletedDelegate? _environmentInvoke;
        private static CompletedDelegate? _controllerInvoke;
        private static CreateEnvironmentDelegate? _hookedCreateEnvironment;
        private static CreateEnvironmentDelegate? _originalCreateEnvironment;
        private static CreateControllerDelegate? _hookedCreateController;
        private static CreateControllerDelegate? _originalCreateController;
        /// <summary>
        /// Each wrapper vtable is built once and shared by every wrapper of its kind.
        /// </summary>
        private static nint _environmentVtable;
        private static nint _controllerVtable;
        private static bool _installed;

        /// <summary>
        /// Returns null on success or on non-Windows systems, and otherwise the exception message,
        /// so callers get a report instead of an exception.
        /// </summary>
        public static string? Disable()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return null;
            }
            try
            {
                Install();
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private static void Install()
        {
            lock (InstallLock)
            {
                // The lock and flag make repeated calls harmless. Patching the import twice would
                // make the hook call itself as the original.
                if (_installed)
                {
                    return;
                }
                // FindImportSlot reads 8-byte thunk entries and requires a PE32+ image, so only
                // 64-bit processes are handled.
                if (IntPtr.Size != 8)
                {
                    throw new InvalidOperationException("The link status bar can only be hidden in a 64-bit window.");
                }
                EnsureDelegates();
                var library = LoadPhotinoNative();
                var import = FindImportSlot(library, "WebView2Loader.dll", "CreateCoreWebView2EnvironmentWithOptions");
                // The loader has already written the resolved address into this slot. That address
                // is kept as the function the hook forwards to before the slot is overwritten.
                var original = Marshal.ReadIntPtr(import);
                _originalCreateEnvironment = Marshal.GetDelegateForFunctionPointer<CreateEnvironmentDelegate>(original);
                WritePointer(import, Marshal.GetFunctionPointerForDelegate(_hookedCreateEnvironment!));
                _installed = true;
            }
        }

        private static nint LoadPhotinoNative()
        {
            // The search checks the app base folder, then the folder of the Photino.NET assembly.
            // Each is tried for a flat copy and then for runtimes/<rid>/native, and the runtime's
            // own probing by name comes last.
            string? runtimeFolder = RuntimeInformation.ProcessArchitecture == Architecture.X64 ? "win-x64" :
                RuntimeInformation.ProcessArchitecture == Architecture.Arm64 ? "win-arm64" : null;
            string? assemblyFolder = Path.GetDirectoryName(typeof(Photino.NET.PhotinoWindow).Assembly.Location);
            string[] folders = [AppContext.BaseDirectory, assemblyFolder ?? ""];
            foreach (string folder in folders)
            {
                if (string.IsNullOrEmpty(folder))
                {
                    continue;
                }
                string publishedPath = Path.Combine(folder, "Photino.Native.dll");
                if (File.Exists(publishedPath))
                {
                    return NativeLibrary.Load(publishedPath);
                }
                if (runtimeFolder != null)
                {
                    string runtimePath = Path.Combine(folder, "runtimes", runtimeFolder, "native", "Photino.Native.dll");
                    if (File.Exists(runtimePath))
                    {
                        return NativeLibrary.Load(runtimePath);
                    }
                }
            }
            if (NativeLibrary.TryLoad("Photino.Native", typeof(Photino.NET.PhotinoWindow).Assembly, null, out var handle))
            {
                return handle;
            }
            throw new InvalidOperationException("Photino.Native.dll was not found.");
        }

        private static void EnsureDelegates()
        {
            // _environmentVtable doubles as the done flag; this method is only called under
            // InstallLock.
            if (_environmentVtable != IntPtr.Zero)
            {
                return;
            }
            _queryInterface = QueryInterface;
            _addRef = AddRef;
            _release = Release;
            _environmentInvoke = EnvironmentInvoke;
            _controllerInvoke = ControllerInvoke;
            _hookedCreateEnvironment = HookedCreateEnvironment;
            _hookedCreateController = HookedCreateController;
            _environmentVtable = CreateVtable(_environmentInvoke);
            _controllerVtable = CreateVtable(_controllerInvoke);
        }

        private static nint CreateVtable(CompletedDelegate invoke)
        {
            // A four-entry table matching IUnknown plus one method: QueryInterface, AddRef,
            // Release, Invoke. It is never freed, since wrappers may point at it for the life of
            // the process.
            var table = Marshal.AllocHGlobal(IntPtr.Size * 4);
            Marshal.WriteIntPtr(table, 0, Marshal.GetFunctionPointerForDelegate(_queryInterface!));
            Marshal.WriteIntPtr(table, IntPtr.Size, Marshal.GetFunctionPointerForDelegate(_addRef!));
            Marshal.WriteIntPtr(table, 2 * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(_release!));
            Marshal.WriteIntPtr(table, 3 * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(invoke));
            return table;
        }

        private static int HookedCreateEnvironment(nint browserExecutableFolder, nint userDataFolder, nint environmentOptions, nint environmentCreatedHandler)
        {
            // If the wrapper cannot be built, the real handler goes through unchanged, so
            // environment creation still proceeds without the status-bar change.
            nint wrapper;
            try
            {
                wrapper = AllocateWrapper(_environmentVtable, environmentCreatedHandler);
            }
            catch
            {
                return _originalCreateEnvironment!(browserExecutableFolder, userDataFolder, environmentOptions, environmentCreatedHandler);
            }
            return _originalCreateEnvironment!(browserExecutableFolder, userDataFolder, environmentOptions, wrapper);
        }

        private static int HookedCreateController(nint self, nint parentWindow, nint handler)
        {
            nint wrapper;
            try
            {
                wrapper = AllocateWrapper(_controllerVtable, handler);
            }
            catch
            {
                return _originalCreateController!(self, parentWindow, handler);
            }
            return _originalCreateController!(self, parentWindow, wrapper);
        }

        private static int EnvironmentInvoke(nint self, int errorCode, nint environment)
        {
            nint createControllerSlot = IntPtr.Zero;
            nint previousCreateController = IntPtr.Zero;
            // The controller method is only patched for a successful environment, and only while
            // the app's handler runs, so only controller creations made during that handler pass
            // through HookedCreateController. The slot lives in the environment's vtable, not in
            // the object, so the previous pointer is written back in finally even if forwarding
            // throws.
            if (errorCode == 0 && environment != IntPtr.Zero)
            {
                try
                {
                    createControllerSlot = PatchCreateController(environment, out previousCreateController);
                }
                catch
                {
                    // A failed patch leaves nothing to restore; the handler is still forwarded.
                    createControllerSlot = IntPtr.Zero;
                }
            }
            try
            {
                return Forward(self, errorCode, environment);
            }
            finally
            {
                if (createControllerSlot != IntPtr.Zero)
                {
                    try
                    {
                        WritePointer(createControllerSlot, previousCreateController);
                    }
                    catch
                    {
                    }
                }
            }
        }

        private static int ControllerInvoke(nint self, int errorCode, nint controller)
        {
            // Any failure while hiding the status bar is swallowed, so the app's handler still
            // receives the controller.
            if (errorCode == 0 && controller != IntPtr.Zero)
            {
                try
                {
                    HideStatusBar(controller);
                }
                catch
                {
                }
            }
            return Forward(self, errorCode, controller);
        }

        private static nint PatchCreateController(nint environment, out nint previous)
        {
            var vtable = Marshal.ReadIntPtr(environment);
            var slot = vtable + CreateControllerSlot * IntPtr.Size;
            previous = Marshal.ReadIntPtr(slot);
            // The previous pointer is saved both for restoring and as the function the controller
            // hook forwards to.
            _originalCreateController = Marshal.GetDelegateForFunctionPointer<CreateControllerDelegate>(previous);
            WritePointer(slot, Marshal.GetFunctionPointerForDelegate(_hookedCreateController!));
            return slot;
        }

        private static void HideStatusBar(nint controller)
        {
            // The chain goes from the controller to CoreWebView2, then to its settings, then to a
            // setter called with 0 (false). Each object obtained is released in a finally,
            // innermost first.
            if (!TryGetComObject(controller, GetCoreWebView2Slot, out var webView))
            {
                return;
            }
            try
            {
                if (!TryGetComObject(webView, GetSettingsSlot, out var settings))
                {
                    return;
                }
                try
                {
                    var function = ReadSlot(settings, PutStatusBarEnabledSlot);
                    var put = Marshal.GetDelegateForFunctionPointer<PutBoolDelegate>(function);
                    put(settings, 0);
                }
                finally
                {
                    ReleaseCom(settings);
                }
            }
            finally
            {
                ReleaseCom(webView);
            }
        }

        /// <summary>
        /// Calls a getter in the given vtable slot. A failing HRESULT or a null result both give
        /// false, and only a true result hands the caller a reference to release.
        /// </summary>
        private static bool TryGetComObject(nint comObject, int slot, out nint result)
        {
            result = IntPtr.Zero;
            var function = ReadSlot(comObject, slot);
            var get = Marshal.GetDelegateForFunctionPointer<GetComPtrDelegate>(function);
            int hr = get(comObject, out result);
            if (hr != 0)
            {
                result = IntPtr.Zero;
                return false;
            }
            return result != IntPtr.Zero;
        }

        private static int Forward(nint self, int errorCode, nint result)
        {
            // The wrapper is two pointers, its vtable then the inner handler, so the handler sits
            // one pointer past the start. This releases the reference AllocateWrapper took, so
            // each wrapper can forward only once.
            var inner = Marshal.ReadIntPtr(self, IntPtr.Size);
            try
            {
                var function = ReadSlot(inner, InvokeSlot);
                var invoke = Marshal.GetDelegateForFunctionPointer<CompletedDelegate>(function);
                return invoke(inner, errorCode, result);
            }
            finally
            {
                ReleaseCom(inner);
            }
        }

        /// <summary>
        /// The inner handler is AddRef'd so it stays alive until Forward calls it and releases it.
        /// </summary>
        private static nint AllocateWrapper(nint vtable, nint original)
        {
            AddRefCom(original);
            var wrapper = Marshal.AllocHGlobal(IntPtr.Size * 2);
            Marshal.WriteIntPtr(wrapper, 0, vtable);
            Marshal.WriteIntPtr(wrapper, IntPtr.Size, original);
            return wrapper;
        }

        private static int QueryInterface(nint self, nint riid, nint ppv)
        {
            if (ppv == IntPtr.Zero)
            {
                return EPointer;
            }
            // The out pointer is cleared first, as COM requires on failure; a matched ID returns
            // the wrapper itself.
            Marshal.WriteIntPtr(ppv, IntPtr.Zero);
            if (riid == IntPtr.Zero)
            {
                return ENoInterface;
            }
            var iid = Marshal.PtrToStructure<Guid>(riid);
            if (iid != IidIUnknown && iid != IidAgileObject && iid != IidEnvironmentCompleted && iid != IidControllerCompleted)
            {
                return ENoInterface;
            }
            Marshal.WriteIntPtr(ppv, self);
            AddRef(self);
            return 0;
        }

        /// <summary>
        /// The wrappers do no reference counting: these fixed return values are only informational,
        /// and the wrapper memory stays allocated.
        /// </summary>
        private static uint AddRef(nint self) => 2;

        private static uint Release(nint self) => 1;

        private static nint ReadSlot(nint comObject, int slot)
        {
            // A COM object's first pointer-sized field is its vtable. Entries are pointer-sized,
            // so slot 3 sits 24 bytes in on 64-bit.
            var vtable = Marshal.ReadIntPtr(comObject);
            return Marshal.ReadIntPtr(vtable, slot * IntPtr.Size);
        }

        private static void AddRefCom(nint comObject)
        {
            if (comObject == IntPtr.Zero)
            {
                return;
            }
            // Slots 1 and 2 of any COM vtable are AddRef and Release.
            var function = ReadSlot(comObject, 1);
            var addRef = Marshal.GetDelegateForFunctionPointer<AddRefDelegate>(function);
            addRef(comObject);
        }

        private static void ReleaseCom(nint comObject)
        {
            if (comObject == IntPtr.Zero)
            {
                return;
            }
            var function = ReadSlot(comObject, 2);
            var release = Marshal.GetDelegateForFunctionPointer<ReleaseDelegate>(function);
            release(comObject);
        }

        private static nint FindImportSlot(nint module, string dllName, string functionName)
        {
            // Walks the loaded module's PE headers. The offset at 0x3C locates the NT headers, and
            // the optional header starts 24 bytes in. The value 0x20B marks PE32+, and the import
            // directory's address is 120 bytes into that optional header.
            int peOffset = Marshal.ReadInt32(module, 0x3C);
            nint nt = module + peOffset;
            short magic = Marshal.ReadInt16(nt, 24);
            if (magic != 0x20B)
            {
                throw new InvalidOperationException("Photino.Native.dll is not a 64-bit image.");
            }
            int importRva = Marshal.ReadInt32(nt, 24 + 120);
            if (importRva == 0)
            {
                throw new InvalidOperationException("Photino.Native.dll has no imports.");
            }
            nint descriptor = module + importRva;
            while (true)
            {
                // Each descriptor holds the lookup table, the DLL name and the address table at
                // offsets 0, 12 and 16; an all-zero descriptor ends the list.
                int lookupRva = Marshal.ReadInt32(descriptor, 0);
                int nameRva = Marshal.ReadInt32(descriptor, 12);
                int addressRva = Marshal.ReadInt32(descriptor, 16);
                if (lookupRva == 0 && nameRva == 0 && addressRva == 0)
                {
                    break;
                }
                if (string.Equals(ReadAscii(module + nameRva), dllName, StringComparison.OrdinalIgnoreCase))
                {
                    // Without a lookup table, the address table is read instead. A negative entry
                    // has the top bit set and names an import by ordinal, so it is skipped;
                    // otherwise it points at a 2-byte hint followed by the name. A match returns
                    // the address-table entry at the same index, which holds the resolved function
                    // pointer.
                    int tableRva = lookupRva != 0 ? lookupRva : addressRva;
                    for (int index = 0; ; index++)
                    {
                        long value = Marshal.ReadInt64(module + tableRva + index * IntPtr.Size);
                        if (value == 0)
                        {
                            break;
                        }
                        if (value >= 0 && ReadAscii(module + (int)value + 2) == functionName)
                        {
                            return module + addressRva + index * IntPtr.Size;
                        }
                    }
                }
                descriptor += ImportDescriptorSize;
            }
            throw new InvalidOperationException("WebView2 environment import was not found.");
        }

        private static string ReadAscii(nint address)
        {
            var bytes = new StringBuilder();
            // Reads at most 260 bytes, up to the terminating zero; longer names come back cut
            // short.
            for (int i = 0; i < 260; i++)
            {
                byte value = Marshal.ReadByte(address, i);
                if (value == 0)
                {
                    break;
                }
                bytes.Append((char)value);
            }
            return bytes.ToString();
        }

        private static void WritePointer(nint address, nint value)
        {
            // The slot's page is made writable only for this one write, and the old protection is
            // restored in finally even if the write throws.
            if (!VirtualProtect(address, (nuint)IntPtr.Size, PageReadWrite, out uint old))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            try
            {
                Marshal.WriteIntPtr(address, value);
            }
            finally
            {
                VirtualProtect(address, (nuint)IntPtr.Size, old, out _);
            }
        }
    }
}
