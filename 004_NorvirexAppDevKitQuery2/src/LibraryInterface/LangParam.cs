namespace Norvirex.AppDevKit.Query2.LibraryInterface
{
    /// <summary>
    /// Query language(LangParam)
    /// </summary>
    public enum LangParam
    {
        /// <summary>unknown</summary>
        unknown = 0,
        /// <summary>English(The United States)</summary>
        engUSA = 1, 
        /// <summary>English(The United Kingdom)</summary>
        engGBR = 2, 
        /// <summary>Japanese</summary>
        jpn = 3, 
        /// <summary>French(Canada)</summary>
        fraCAN = 4,
        /// <summary>French(France)</summary>
        fraFRA = 5,
        /// <summary>German</summary>
        deu = 6,
        /// <summary>Italian</summary>
        ita = 7,
        /// <summary>Spanish</summary>
        spa = 8,
        /// <summary>Portuguese(Portugal)</summary>
        porPRT = 9,
        /// <summary>Portuguese(Brazil)</summary>
        porBRA = 10,
        /// <summary>Dutch</summary>
        nid = 11,
        /// <summary>Norwegian</summary>
        nor = 12,
        /// <summary>Swedish</summary>
        swe = 13,
        /// <summary>Danish</summary>
        dan = 14,
        /// <summary>Finnish</summary>
        fin = 15,
        /// <summary>Indonesian</summary>
        ind = 16,
        /// <summary>Russian</summary>
        rus = 17,
        /// <summary>Bulgarian</summary>
        bul = 18,
        /// <summary>Ukrainian</summary>
        ukr = 19,
        /// <summary>Czech</summary>
        ces = 20,
        /// <summary>Hungarian</summary>
        hun = 21,
        /// <summary>Polish</summary>
        pol = 22,
        /// <summary>Romanian</summary>
        ron = 23,
        /// <summary>Slovak</summary>
        slk = 24,
        /// <summary>Slovene</summary>
        slv = 25,
        /// <summary>Serbian</summary>
        srp = 26,
        /// <summary>Croatian</summary>
        hrv = 27,
        /// <summary>Turkish</summary>
        tur = 28,
        /// <summary>Arabic</summary>
        ara = 29,
        /// <summary>Vietnamese</summary>
        vie = 30,
        /// <summary>Thai</summary>
        tha = 31,
        /// <summary>Chinese(PRC)</summary>
        zhoCHN = 32,
        /// <summary>Chinese(Taiwan)</summary>
        zhoTWN = 33,
        /// <summary>Korean</summary>
        kor = 34
    };
}
