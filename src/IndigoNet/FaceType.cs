/*
 * Enumerates two face kinds, TRI valued 0 and QUAD valued 1.
 */
namespace Indigo
{
    public enum FaceType
    {
        TRI = 0,
        QUAD = 1
    }
}
