namespace iw {
/// <summary>
/// Readers and writers of the codec's defined types. Like MrsGen.get_str and set_str they return
/// the number of bytes consumed or written, and 0 when the value does not fit.
/// </summary>
public class Defs {
    /// <summary>
    /// A ResultCode takes 4 bytes, little endian.
    /// </summary>
    public static uint get_ResultCode(byte[] buf, uint ofs, ref ResultCode v, uint avail) {
        if (avail < 4) { return 0; }
        v = (ResultCode)MrsGen.get_i32(buf, ofs);
        return 4;
    }

    public static uint set_ResultCode(byte[] buf, uint ofs, ResultCode v, uint bufleft) {
        if (bufleft < 4) { return 0; }
        MrsGen.set_i32(buf, ofs, (int)v);
        return 4;
    }
}
}
