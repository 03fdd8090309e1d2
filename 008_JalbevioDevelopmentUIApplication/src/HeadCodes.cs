/*
 * Head code values that HeadDecode maps to display labels.
 */
namespace Jalbevio.Development.UIApplication
{
    class HeadCodes
    {
        public const int HEAD_200 = 0;
        public const int HEAD_20 = 1;
        public const int HEAD_1000 = 2;
        public const int HEAD_NONE = 3;
    }
}
