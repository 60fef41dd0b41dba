/*
 * Callback message record whose sequential layout with 8-byte packing keeps the fields in declared
 * order for native interop. The parameter is passed as a pointer together with its size.
 */
using System;
using System.Runtime.InteropServices;

namespace Steamworks;

[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct CallbackMsg_t {
    public int m_hSteamUser;
    public int m_iCallback;
    public IntPtr m_pubParam;
    public int m_cubParam;
}
