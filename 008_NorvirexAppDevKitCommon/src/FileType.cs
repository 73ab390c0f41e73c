/*
 * File formats numbered zero through fourteen without gaps; casting any other integer still
 * compiles but names no member.
 */
namespace Norvirex.AppDevKit.Common
{
    public enum FileType
    {
        JPEG = 0,
        BMP = 1,
        TIFF = 2,
        PNG = 3,
        XML = 4,
        PDF = 5,
        HTML = 6,
        RTF = 7,
        TEXT = 8,
        MULTI_TIFF = 9,
        XPS = 10,
        GIF = 11,
        FixedPageDocument = 12,
        Image = 13,
        ImageRaw = 14,
    }
}
