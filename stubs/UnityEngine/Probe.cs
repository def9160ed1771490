namespace UnityEngine { public static class ProbeX { public static int One() => 1; } }
