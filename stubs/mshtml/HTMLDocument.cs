// Stand-in for the Microsoft.mshtml interop assembly, which no package registry serves: only the
// HTMLDocument type that PatchNotesView casts to. It is declared as the document's COM interface
// (IHTMLDocument2), so the cast also holds against the real browser document on Windows; its members
// are reached late-bound through IDispatch.
using System.Runtime.InteropServices;

namespace mshtml
{
    [ComImport]
    [Guid("332C4425-26CB-11D0-B483-00C04FD90119")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface HTMLDocument
    {
    }
}
