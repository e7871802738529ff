namespace IXVEVO.SmartTasks
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum CaptureSize
    {
        [System.Runtime.Serialization.EnumMember(Value = @"auto")]
        Auto = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"letter")]
        Letter = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"a3")]
        A3 = 2,

        [System.Runtime.Serialization.EnumMember(Value = @"a4")]
        A4 = 3,

        [System.Runtime.Serialization.EnumMember(Value = @"a5")]
        A5 = 4,

        [System.Runtime.Serialization.EnumMember(Value = @"a6")]
        A6 = 5,

        [System.Runtime.Serialization.EnumMember(Value = @"architecture-b")]
        ArchitectureB = 6,

        [System.Runtime.Serialization.EnumMember(Value = @"b5")]
        B5 = 7,

        [System.Runtime.Serialization.EnumMember(Value = @"b6")]
        B6 = 8,

        [System.Runtime.Serialization.EnumMember(Value = @"c5")]
        C5 = 9,

        [System.Runtime.Serialization.EnumMember(Value = @"c6")]
        C6 = 10,

        [System.Runtime.Serialization.EnumMember(Value = @"chou3")]
        Chou3 = 11,

        [System.Runtime.Serialization.EnumMember(Value = @"chou4")]
        Chou4 = 12,

        [System.Runtime.Serialization.EnumMember(Value = @"comm-10")]
        Comm10 = 13,

        [System.Runtime.Serialization.EnumMember(Value = @"comm-9")]
        Comm9 = 14,

        [System.Runtime.Serialization.EnumMember(Value = @"dl")]
        Dl = 15,

        [System.Runtime.Serialization.EnumMember(Value = @"exec")]
        Exec = 16,

        [System.Runtime.Serialization.EnumMember(Value = @"foolscap")]
        Foolscap = 17,

        [System.Runtime.Serialization.EnumMember(Value = @"government-legal")]
        GovernmentLegal = 18,

        [System.Runtime.Serialization.EnumMember(Value = @"hagaki")]
        Hagaki = 19,

        [System.Runtime.Serialization.EnumMember(Value = @"jis-b4")]
        JisB4 = 20,

        [System.Runtime.Serialization.EnumMember(Value = @"jis-b5")]
        JisB5 = 21,

        [System.Runtime.Serialization.EnumMember(Value = @"jis-b6")]
        JisB6 = 22,

        [System.Runtime.Serialization.EnumMember(Value = @"l")]
        L = 23,

        [System.Runtime.Serialization.EnumMember(Value = @"ledger")]
        Ledger = 24,

        [System.Runtime.Serialization.EnumMember(Value = @"legal")]
        Legal = 25,

        [System.Runtime.Serialization.EnumMember(Value = @"mixed-letter-legal")]
        MixedLetterLegal = 26,

        [System.Runtime.Serialization.EnumMember(Value = @"monarch-envelope")]
        MonarchEnvelope = 27,

        [System.Runtime.Serialization.EnumMember(Value = @"oficio-216x340mm")]
        Oficio216x340mm = 28,

        [System.Runtime.Serialization.EnumMember(Value = @"oufuku")]
        Oufuku = 29,

        [System.Runtime.Serialization.EnumMember(Value = @"ra3")]
        Ra3 = 30,

        [System.Runtime.Serialization.EnumMember(Value = @"ra4")]
        Ra4 = 31,

        [System.Runtime.Serialization.EnumMember(Value = @"sra3")]
        Sra3 = 32,

        [System.Runtime.Serialization.EnumMember(Value = @"sra4")]
        Sra4 = 33,

        [System.Runtime.Serialization.EnumMember(Value = @"statement")]
        Statement = 34,

        [System.Runtime.Serialization.EnumMember(Value = @"2l")]
        _2l = 35,

        [System.Runtime.Serialization.EnumMember(Value = @"3x5")]
        _3x5 = 36,

        [System.Runtime.Serialization.EnumMember(Value = @"4x6")]
        _4x6 = 37,

        [System.Runtime.Serialization.EnumMember(Value = @"5x7")]
        _5x7 = 38,

        [System.Runtime.Serialization.EnumMember(Value = @"5x8")]
        _5x8 = 39,

        [System.Runtime.Serialization.EnumMember(Value = @"8k")]
        _8k = 40,

        [System.Runtime.Serialization.EnumMember(Value = @"8k-260x368mm")]
        _8k260x368mm = 41,

        [System.Runtime.Serialization.EnumMember(Value = @"8k-270x390mm")]
        _8k270x390mm = 42,

        [System.Runtime.Serialization.EnumMember(Value = @"10x15cm")]
        _10x15cm = 43,
            
        [System.Runtime.Serialization.EnumMember(Value = @"11x17")]
        _11x17 = 44,

        [System.Runtime.Serialization.EnumMember(Value = @"16k")]
        _16k = 45,

        [System.Runtime.Serialization.EnumMember(Value = @"16k-184x260mm")]
        _16k184x260mm = 46,

        [System.Runtime.Serialization.EnumMember(Value = @"16k-195x270mm")]
        _16k195x270mm = 47,
    }
}
