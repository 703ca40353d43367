// The program's hidden-string table (jg.ti). Its encoded text is not part of this source, and by
// the owner's rule no value is guessed and no decoder is written: every getter returns its own name,
// each capital letter marked with '-'.
namespace jg;

/// <summary>
/// Hidden strings read by the App (aliased Strings / StringTable in its files). Each getter returns
/// its own name (nameof), never a decoded value.
/// </summary>
internal static class ti
{
    // Names equal ignoring case (fM, fm) would name one file on a case-insensitive disk, so each
    // capital letter is marked with '-', which no name holds: fM reads "f-M", fm stays "fm".
    private static string Mark(string name) => string.Concat(name.Select(c => char.IsUpper(c) ? "-" + c : c.ToString()));

    internal static string @as() => Mark(nameof(@as));
    internal static string CN() => Mark(nameof(CN));
    internal static string CZ() => Mark(nameof(CZ));
    internal static string Cn() => Mark(nameof(Cn));
    internal static string Cp() => Mark(nameof(Cp));
    internal static string DL() => Mark(nameof(DL));
    internal static string DM() => Mark(nameof(DM));
    internal static string EB() => Mark(nameof(EB));
    internal static string ES() => Mark(nameof(ES));
    internal static string Ea() => Mark(nameof(Ea));
    internal static string Eb() => Mark(nameof(Eb));
    internal static string Es() => Mark(nameof(Es));
    internal static string FB() => Mark(nameof(FB));
    internal static string Fb() => Mark(nameof(Fb));
    internal static string Fz() => Mark(nameof(Fz));
    internal static string JB() => Mark(nameof(JB));
    internal static string JC() => Mark(nameof(JC));
    internal static string JD() => Mark(nameof(JD));
    internal static string JH() => Mark(nameof(JH));
    internal static string JI() => Mark(nameof(JI));
    internal static string JJ() => Mark(nameof(JJ));
    internal static string Ja() => Mark(nameof(Ja));
    internal static string Jb() => Mark(nameof(Jb));
    internal static string Jc() => Mark(nameof(Jc));
    internal static string Jg() => Mark(nameof(Jg));
    internal static string Jh() => Mark(nameof(Jh));
    internal static string Ji() => Mark(nameof(Ji));
    internal static string aT() => Mark(nameof(aT));
    internal static string aU() => Mark(nameof(aU));
    internal static string at() => Mark(nameof(at));
    internal static string au() => Mark(nameof(au));
    internal static string bP() => Mark(nameof(bP));
    internal static string cB() => Mark(nameof(cB));
    internal static string cr() => Mark(nameof(cr));
    internal static string fA() => Mark(nameof(fA));
    internal static string fB() => Mark(nameof(fB));
    internal static string fK() => Mark(nameof(fK));
    internal static string fM() => Mark(nameof(fM));
    internal static string fN() => Mark(nameof(fN));
    internal static string fO() => Mark(nameof(fO));
    internal static string fP() => Mark(nameof(fP));
    internal static string fQ() => Mark(nameof(fQ));
    internal static string fR() => Mark(nameof(fR));
    internal static string fX() => Mark(nameof(fX));
    internal static string fY() => Mark(nameof(fY));
    internal static string fa() => Mark(nameof(fa));
    internal static string fm() => Mark(nameof(fm));
    internal static string fn() => Mark(nameof(fn));
    internal static string fo() => Mark(nameof(fo));
    internal static string fp() => Mark(nameof(fp));
    internal static string fq() => Mark(nameof(fq));
    internal static string fw() => Mark(nameof(fw));
    internal static string fx() => Mark(nameof(fx));
    internal static string gF() => Mark(nameof(gF));
    internal static string gG() => Mark(nameof(gG));
    internal static string gW() => Mark(nameof(gW));
    internal static string gX() => Mark(nameof(gX));
    internal static string gY() => Mark(nameof(gY));
    internal static string gZ() => Mark(nameof(gZ));
    internal static string ga() => Mark(nameof(ga));
    internal static string ge() => Mark(nameof(ge));
    internal static string gf() => Mark(nameof(gf));
    internal static string gw() => Mark(nameof(gw));
    internal static string gx() => Mark(nameof(gx));
    internal static string gy() => Mark(nameof(gy));
    internal static string iO() => Mark(nameof(iO));
    internal static string s() => Mark(nameof(s));
}
