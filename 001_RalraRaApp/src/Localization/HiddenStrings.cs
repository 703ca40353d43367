// The program's hidden-string table (jg.ti). Its encoded text is not part of this source, and by
// the owner's rule no value is guessed and no decoder is written: every getter returns its own name.
namespace jg;

/// <summary>
/// Hidden strings read by the App (aliased Strings / StringTable in its files). Each getter returns
/// its own name (nameof), never a decoded value.
/// </summary>
internal static class ti
{
    internal static string @as() => nameof(@as);
    internal static string CN() => nameof(CN);
    internal static string CZ() => nameof(CZ);
    internal static string Cn() => nameof(Cn);
    internal static string Cp() => nameof(Cp);
    internal static string DL() => nameof(DL);
    internal static string DM() => nameof(DM);
    internal static string EB() => nameof(EB);
    internal static string ES() => nameof(ES);
    internal static string Ea() => nameof(Ea);
    internal static string Eb() => nameof(Eb);
    internal static string Es() => nameof(Es);
    internal static string FB() => nameof(FB);
    internal static string Fb() => nameof(Fb);
    internal static string Fz() => nameof(Fz);
    internal static string JB() => nameof(JB);
    internal static string JC() => nameof(JC);
    internal static string JD() => nameof(JD);
    internal static string JH() => nameof(JH);
    internal static string JI() => nameof(JI);
    internal static string JJ() => nameof(JJ);
    internal static string Ja() => nameof(Ja);
    internal static string Jb() => nameof(Jb);
    internal static string Jc() => nameof(Jc);
    internal static string Jg() => nameof(Jg);
    internal static string Jh() => nameof(Jh);
    internal static string Ji() => nameof(Ji);
    internal static string aT() => nameof(aT);
    internal static string aU() => nameof(aU);
    internal static string at() => nameof(at);
    internal static string au() => nameof(au);
    internal static string bP() => nameof(bP);
    internal static string cB() => nameof(cB);
    internal static string cr() => nameof(cr);
    internal static string fA() => nameof(fA);
    internal static string fB() => nameof(fB);
    internal static string fK() => nameof(fK);
    internal static string fM() => nameof(fM);
    internal static string fN() => nameof(fN);
    internal static string fO() => nameof(fO);
    internal static string fP() => nameof(fP);
    internal static string fQ() => nameof(fQ);
    internal static string fR() => nameof(fR);
    internal static string fX() => nameof(fX);
    internal static string fY() => nameof(fY);
    internal static string fa() => nameof(fa);
    internal static string fm() => nameof(fm);
    internal static string fn() => nameof(fn);
    internal static string fo() => nameof(fo);
    internal static string fp() => nameof(fp);
    internal static string fq() => nameof(fq);
    internal static string fw() => nameof(fw);
    internal static string fx() => nameof(fx);
    internal static string gF() => nameof(gF);
    internal static string gG() => nameof(gG);
    internal static string gW() => nameof(gW);
    internal static string gX() => nameof(gX);
    internal static string gY() => nameof(gY);
    internal static string gZ() => nameof(gZ);
    internal static string ga() => nameof(ga);
    internal static string ge() => nameof(ge);
    internal static string gf() => nameof(gf);
    internal static string gw() => nameof(gw);
    internal static string gx() => nameof(gx);
    internal static string gy() => nameof(gy);
    internal static string iO() => nameof(iO);
    internal static string s() => nameof(s);
}
