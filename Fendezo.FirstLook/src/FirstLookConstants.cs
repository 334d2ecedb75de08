/*
 * Declares three public enums: the authentication modes, the supported locales and the two survey
 * channels. Nothing in this file gives their values any behaviour.
 */
using Fendezo.FirstLook.Identity;

namespace Fendezo.FirstLook
{
    public enum FirstLookAuthMode
    {
        Anonymous,
        Steam,
    }

    public enum FirstLookLocale
    {
        EN,
        AR,
        DE,
        ES,
        ES_ES,
        FR,
        HI,
        ID,
        IT,
        JA,
        KO,
        MS,
        PL,
        PT,
        PT_PT,
        RU,
        TH,
        TR,
        UR,
        VI,
        ZH,
        ZH_TW,
        BG,
        CS,
        DA,
        EL,
        FI,
        HR,
        HU,
        LT,
        NL,
        NO,
        RO,
        SV,
        UK
    }

    public enum FirstLookSurveyChannel
    {
        Triggered,
        Feedback
    }
}
