/*
 * Names the paper sizes the kit can express. NotSpecified is 0, so a default MediaSize is
 * NotSpecified. NotSupported and CustomPaper come before the named sizes.
 */
namespace Norvirex.AppDevKit.Common
{
    public enum MediaSize
    {
        NotSpecified,
        NotSupported,
        CustomPaper,
        A0, A1, A2, A3, A4, A5, A6, A7, A8, A9, A10,
        B0, B1, B2, B3, B4, B5, B6, B7, B8, B9, B10,
        C0, C1, C2, C3, C4, C5, C6, C7, C8, C9, C10,
        JISB0, JISB1, JISB2, JISB3, JISB4, JISB5, JISB6, JISB7, JISB8, JISB9, JISB10,
        Letter, Legal, Ledger, Tabloid, Executive, Statement, Folio, Monarch, Legal2,
        Hagaki, Postcard, Chou3, You4, Envelope_3, Envelope_4, Envelope_Monarch, INK_C5,
        Index_4x6, Photo4in6, Photo_L, Photo_JapanL, Photo_Japan_2L, BrHalfLetter, BrQuarterLetter,
        Marukyuu_Label, BusinessCard, MexicanLegal, IndiaLegal,
    }
}
