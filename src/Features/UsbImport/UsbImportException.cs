/*
 * Thrown when an import can't start; its message comes from the language service.
 */
namespace LorsaLio.LocalSound.Features.UsbImport;

public class UsbImportException : Exception
{
    public UsbImportException(string message) : base(message)
    {
    }
}
