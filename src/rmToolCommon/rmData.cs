namespace rmToolCommon
{
    /// <summary>A node: its position, restraint bits (1 x, 2 y, 4 z) and, after a solve, its mean warp and weft stress.</summary>
    public class fpoint
    {
        public double x, y, z;
        public int restraint;
        public double sx, sy;
    }

    /// <summary>A membrane face: node indexes (a triangle has index[2] == index[3]), prestress, pressure and, after a solve, its Cauchy stresses.</summary>
    public class faceData
    {
        public int[] index = new int[4];
        public double Qwarp, Qweft, pressure;
        public double cauchy_x, cauchy_y;
    }

    /// <summary>A cable, tension truss or beam between two nodes.</summary>
    public class cableData
    {
        public int[] index = new int[2];
        public int type;
        public double Qwarp, F, E, Lr;
        public uint mflags;
    }

    /// <summary>The engine's return codes.</summary>
    public static class rmUtil
    {
        public const int RM_OK = 0;
        public const int RM_ERR_NULLNODE = 1;
        public const int RM_ERR_ZERODOF = 100;
        public const int RM_ERR_NOREST = 200;
        public const int RM_ERR_MAXDOF = 300;
        public const int RM_ERR_QUAD = 500;
    }
}
