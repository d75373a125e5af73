using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace LorsaLio.LocalSound.Features.Background;

// The TypedEventHandler<SystemMediaTransportControls, PlaybackPositionChangeRequestedEventArgs> delegate, without the generated interface.
[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[Guid("44e34f15-bdc0-50a7-ace4-39e91fb753f1")]
public interface IMediaPositionChangeRequestedHandler
{
	// The winrt ABI handler signature behind the delegate: (sender, args) => HRESULT.
	[MethodImpl(MethodImplOptions.PreserveSig)]
	int Invoke(IntPtr sender, IntPtr args);
}
