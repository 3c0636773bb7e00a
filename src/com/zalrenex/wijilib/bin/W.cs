namespace com.zalrenex.wijilib.bin
{
    /// <summary>
    /// Key names of the template JSON files (V) and the option tag / control names (P). Their real
    /// texts are hidden: each constant holds its own name, so templates are written with those keys.
    /// </summary>
    public static class W
    {
        public static class V
        {
            public const string aio = "aio";
            public const string ajj = "ajj";
            public const string aln = "aln";
            public const string alz = "alz";
            public const string ath = "ath";
            public const string btf = "btf";
            public const string bth = "bth";
            public const string bxv = "bxv";
            public const string cef = "cef";
            public const string cmp = "cmp";
            public const string cng = "cng";
            public const string cot = "cot";
            public const string dhu = "dhu";
            public const string dke = "dke";
            public const string efu = "efu";
            public const string elh = "elh";
            public const string fst = "fst";
            public const string ftw = "ftw";
            public const string fxx = "fxx";
            public const string guf = "guf";
            public const string hwr = "hwr";
            public const string ibt = "ibt";
            public const string ixb = "ixb";
            public const string jbo = "jbo";
            public const string jfr = "jfr";
            public const string jsm = "jsm";
            public const string jua = "jua";
            public const string kjz = "kjz";
            public const string lgf = "lgf";
            public const string ndk = "ndk";
            public const string ndt = "ndt";
            public const string ndv = "ndv";
            public const string nhy = "nhy";
            public const string ni = "ni";
            public const string nib = "nib";
            public const string ntw = "ntw";
            public const string nwe = "nwe";
            public const string nxx = "nxx";
            public const string nyf = "nyf";
            public const string nzg = "nzg";
            public const string ond = "ond";
            public const string orc = "orc";
            public const string pbr = "pbr";
            public const string pur = "pur";
            public const string rff = "rff";
            public const string rfg = "rfg";
            public const string rfj = "rfj";
            public const string sot = "sot";
            public const string szt = "szt";
            public const string tex = "tex";
            public const string tff = "tff";
            public const string tgr = "tgr";
            public const string thr = "thr";
            public const string tuw = "tuw";
            public const string uep = "uep";
            public const string uhh = "uhh";
            public const string uht = "uht";
            public const string unk = "unk";
            public const string utg = "utg";
            public const string uuf = "uuf";
            public const string uui = "uui";
            public const string uuk = "uuk";
            public const string uun = "uun";
            public const string uux = "uux";
            public const string uuz = "uuz";
            public const string uzs = "uzs";
            public const string vkt = "vkt";
            public const string vwc = "vwc";
            public const string vzl = "vzl";
            public const string xbq = "xbq";
            public const string xcr = "xcr";
            public const string xgk = "xgk";
            public const string xkb = "xkb";
            public const string xtu = "xtu";
            public const string xvx = "xvx";
            public const string xzb = "xzb";
            public const string zod = "zod";
            public const string zwo = "zwo";
            public const string zwq = "zwq";
            public const string zwv = "zwv";
        }

        public static class P
        {
            public const string cki = "cki";
            public const string dfi = "dfi";
            public const string dsr = "dsr";
            public const string edf = "edf";
            public const string ejk = "ejk";
            public const string eyj = "eyj";
            public const string hye = "hye";
            public const string icx = "icx";
            public const string krk = "krk";
            public const string kww = "kww";
            public const string tcl = "tcl";
            public const string vfx = "vfx";
            public const string xdt = "xdt";
        }
    }
}
