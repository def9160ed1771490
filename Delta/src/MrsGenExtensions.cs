/// <summary>
/// MrsGen's byte-buffer readers and writers called on the buffer itself (buf.set_bool(0, true)).
/// Each forwards to the MrsGen method of the same name.
/// </summary>
public static class MrsGenExtensions
{
    /// <summary>
    /// The avail and bufleft limits, and the uint returned by get_str and set_str, pass through
    /// unchanged; MrsGen defines what they mean.
    /// </summary>
    public static bool get_bool(this byte[] buf, uint ofs) { return MrsGen.get_bool(buf, ofs); }
    public static byte get_u8(this byte[] buf, uint ofs) { return MrsGen.get_u8(buf, ofs); }
    public static int get_i32(this byte[] buf, uint ofs) { return MrsGen.get_i32(buf, ofs); }
    public static long get_i64(this byte[] buf, uint ofs) { return MrsGen.get_i64(buf, ofs); }
    public static float get_f32(this byte[] buf, uint ofs) { return MrsGen.get_f32(buf, ofs); }
    public static double get_f64(this byte[] buf, uint ofs) { return MrsGen.get_f64(buf, ofs); }
    public static uint get_str(this byte[] buf, uint ofs, ref string s, uint avail) { return MrsGen.get_str(buf, ofs, ref s, avail); }

    public static void set_bool(this byte[] buf, uint ofs, bool b) { MrsGen.set_bool(buf, ofs, b); }
    public static void set_u8(this byte[] buf, uint ofs, byte v) { MrsGen.set_u8(buf, ofs, v); }
    public static void set_i32(this byte[] buf, uint ofs, int v) { MrsGen.set_i32(buf, ofs, v); }
    public static void set_i64(this byte[] buf, uint ofs, long v) { MrsGen.set_i64(buf, ofs, v); }
    public static void set_f32(this byte[] buf, uint ofs, float v) { MrsGen.set_f32(buf, ofs, v); }
    public static void set_f64(this byte[] buf, uint ofs, double v) { MrsGen.set_f64(buf, ofs, v); }
    public static uint set_str(this byte[] buf, uint ofs, string s, uint bufleft) { return MrsGen.set_str(buf, ofs, s, bufleft); }
}
