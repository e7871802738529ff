namespace IXVEVO.Roam
{
    using System = global::System;

    // The parts of Policy and Printer that Customs.cs names; no caller reads their members.

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public class AllowedPrintOptions
    {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public class Quota2
    {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public class Link
    {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public class Icons
    {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public class CopiesSupported
    {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
    public class JobKOctetsSupported
    {
    }
}
