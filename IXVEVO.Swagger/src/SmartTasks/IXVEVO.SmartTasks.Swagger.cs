namespace IXVEVO.SmartTasks
{
	using System = global::System;

	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
	public enum MediaSize
	{

		[System.Runtime.Serialization.EnumMember(Value = "auto")]
		Auto = 0,

		[System.Runtime.Serialization.EnumMember(Value = "na_letter_8.5x11in")]
		Na_letter_8_5x11in = 1,

		[System.Runtime.Serialization.EnumMember(Value = "na_legal_8.5x14in")]
		Na_legal_8_5x14in = 2,

		[System.Runtime.Serialization.EnumMember(Value = "na_executive_7.25x10.5in")]
		Na_executive_7_25x10_5in = 3,

		[System.Runtime.Serialization.EnumMember(Value = "na_invoice_5.5x8.5in")]
		Na_invoice_5_5x8_5in = 4,

		[System.Runtime.Serialization.EnumMember(Value = "na_foolscap_8.5x13in")]
		Na_foolscap_8_5x13in = 5,

		[System.Runtime.Serialization.EnumMember(Value = "na_ledger_11x17in")]
		Na_ledger_11x17in = 6,

		[System.Runtime.Serialization.EnumMember(Value = "na_arch-b_12x18in")]
		Na_archB_12x18in = 7,

		[System.Runtime.Serialization.EnumMember(Value = "na_index-3x5_3x5in")]
		Na_index3x5_3x5in = 8,

		[System.Runtime.Serialization.EnumMember(Value = "na_index-4x6_4x6in")]
		Na_index4x6_4x6in = 9,

		[System.Runtime.Serialization.EnumMember(Value = "na_5x7_5x7in")]
		Na_5x7_5x7in = 10,

		[System.Runtime.Serialization.EnumMember(Value = "na_index-5x8_5x8in")]
		Na_index5x8_5x8in = 11,

		[System.Runtime.Serialization.EnumMember(Value = "iso_a3_297x420mm")]
		Iso_a3_297x420mm = 12,

		[System.Runtime.Serialization.EnumMember(Value = "iso_a4_210x297mm")]
		Iso_a4_210x297mm = 13,

		[System.Runtime.Serialization.EnumMember(Value = "iso_a5_148x210mm")]
		Iso_a5_148x210mm = 14,

		[System.Runtime.Serialization.EnumMember(Value = "iso_a6_105x148mm")]
		Iso_a6_105x148mm = 15,

		[System.Runtime.Serialization.EnumMember(Value = "iso_ra3_305x430mm")]
		Iso_ra3_305x430mm = 16,

		[System.Runtime.Serialization.EnumMember(Value = "iso_sra3_320x450mm")]
		Iso_sra3_320x450mm = 17,

		[System.Runtime.Serialization.EnumMember(Value = "iso_ra4_215x305mm")]
		Iso_ra4_215x305mm = 18,

		[System.Runtime.Serialization.EnumMember(Value = "iso_sra4_225x320mm")]
		Iso_sra4_225x320mm = 19,

		[System.Runtime.Serialization.EnumMember(Value = "jis_b4_257x364mm")]
		Jis_b4_257x364mm = 20,

		[System.Runtime.Serialization.EnumMember(Value = "jis_b5_182x257mm")]
		Jis_b5_182x257mm = 21,

		[System.Runtime.Serialization.EnumMember(Value = "jis_b6_128x182mm")]
		Jis_b6_128x182mm = 22,

		[System.Runtime.Serialization.EnumMember(Value = "oe_photo-l_3.5x5in")]
		Oe_photoL_3_5x5in = 23,

		[System.Runtime.Serialization.EnumMember(Value = "om_small-photo_100x150mm")]
		Om_smallPhoto_100x150mm = 24,

		[System.Runtime.Serialization.EnumMember(Value = "na_oficio_8.5x13.4in")]
		Na_oficio_8_5x13_4in = 25,

		[System.Runtime.Serialization.EnumMember(Value = "om_8k_270x390mm")]
		Om_8k_270x390mm = 26,

		[System.Runtime.Serialization.EnumMember(Value = "om_16k_195x270mm")]
		Om_16k_195x270mm = 27,

		[System.Runtime.Serialization.EnumMember(Value = "om_8k_260x368mm")]
		Om_8k_260x368mm = 28,

		[System.Runtime.Serialization.EnumMember(Value = "om_16k_184x260mm")]
		Om_16k_184x260mm = 29,

		[System.Runtime.Serialization.EnumMember(Value = "roc_8k_10.75x15.5in")]
		Roc_8k_10_75x15_5in = 30,

		[System.Runtime.Serialization.EnumMember(Value = "roc_16k_197x273mm")]
		Roc_16k_197x273mm = 31,

		[System.Runtime.Serialization.EnumMember(Value = "jpn_hagaki_100x148mm")]
		Jpn_hagaki_100x148mm = 32,

		[System.Runtime.Serialization.EnumMember(Value = "jpn_oufuku_148x200mm")]
		Jpn_oufuku_148x200mm = 33,

		[System.Runtime.Serialization.EnumMember(Value = "na_number-9_3.875x8.875in")]
		Na_number9_3_875x8_875in = 34,

		[System.Runtime.Serialization.EnumMember(Value = "na_number-10_4.125x9.5in")]
		Na_number10_4_125x9_5in = 35,

		[System.Runtime.Serialization.EnumMember(Value = "na_monarch_3.875x7.5in")]
		Na_monarch_3_875x7_5in = 36,

		[System.Runtime.Serialization.EnumMember(Value = "iso_b5_176x250mm")]
		Iso_b5_176x250mm = 37,

		[System.Runtime.Serialization.EnumMember(Value = "iso_c5_162x229mm")]
		Iso_c5_162x229mm = 38,

		[System.Runtime.Serialization.EnumMember(Value = "iso_c6_114x162mm")]
		Iso_c6_114x162mm = 39,

		[System.Runtime.Serialization.EnumMember(Value = "iso_dl_110x220mm")]
		Iso_dl_110x220mm = 40,

		[System.Runtime.Serialization.EnumMember(Value = "jpn_chou3_120x235mm")]
		Jpn_chou3_120x235mm = 41,

		[System.Runtime.Serialization.EnumMember(Value = "jpn_chou4_90x205mm")]
		Jpn_chou4_90x205mm = 42
	}

	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
	public enum MediaType
	{

		[System.Runtime.Serialization.EnumMember(Value = "stationery")]
		Stationery = 0,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.premium-inkjet")]
		Com_hp_premiumInkjet = 1,

		[System.Runtime.Serialization.EnumMember(Value = "photographic-glossy")]
		PhotographicGlossy = 2,

		[System.Runtime.Serialization.EnumMember(Value = "transparency")]
		Transparency = 3,

		[System.Runtime.Serialization.EnumMember(Value = "transfer")]
		Transfer = 4,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.advanced-photo")]
		Com_hp_advancedPhoto = 5,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.brochure-glossy")]
		Com_hp_brochureGlossy = 6,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.brochure-matte")]
		Com_hp_brochureMatte = 7,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.everyday-glossy")]
		Com_hp_everydayGlossy = 8,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.everyday-matte")]
		Com_hp_everydayMatte = 9,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.premium-photo")]
		Com_hp_premiumPhoto = 10,

		[System.Runtime.Serialization.EnumMember(Value = "photographic")]
		Photographic = 11,

		[System.Runtime.Serialization.EnumMember(Value = "disc")]
		Disc = 12,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.premium-presentation")]
		Com_hp_premiumPresentation = 13,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.bright-white")]
		Com_hp_brightWhite = 14,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.stationery-bond")]
		Com_hp_stationeryBond = 15,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.recycled-bond")]
		Com_hp_recycledBond = 16,

		[System.Runtime.Serialization.EnumMember(Value = "stationery-coated")]
		StationeryCoated = 17,

		[System.Runtime.Serialization.EnumMember(Value = "stationery-heavyweight-coated")]
		StationeryHeavyweightCoated = 18,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.generic-coated")]
		Com_hp_genericCoated = 19,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.generic-heavy-coated")]
		Com_hp_genericHeavyCoated = 20,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.natural-tracing")]
		Com_hp_naturalTracing = 21,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.generic-natl-tracing-light")]
		Com_hp_genericNatlTracingLight = 22,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.generic-natl-tracing")]
		Com_hp_genericNatlTracing = 23,

		[System.Runtime.Serialization.EnumMember(Value = "stationery-fine")]
		StationeryFine = 24,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.photographic-high-gloss")]
		Com_hp_photographicHighGloss = 25,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.photographic-satin")]
		Com_hp_photographicSatin = 26,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.premium-gloss")]
		Com_hp_premiumGloss = 27,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.premium-satin")]
		Com_hp_premiumSatin = 28,

		[System.Runtime.Serialization.EnumMember(Value = "photographic-satin")]
		PhotographicSatin = 29,

		[System.Runtime.Serialization.EnumMember(Value = "plastic-satin")]
		PlasticSatin = 30,

		[System.Runtime.Serialization.EnumMember(Value = "photographic-matte")]
		PhotographicMatte = 31,

		[System.Runtime.Serialization.EnumMember(Value = "self-adhesive")]
		SelfAdhesive = 32,

		[System.Runtime.Serialization.EnumMember(Value = "labels-satin")]
		LabelsSatin = 33,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.ecosmart-lite")]
		Com_hp_ecosmartLite = 34,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.stationery-lightweight")]
		Com_hp_stationeryLightweight = 35,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.intermediate")]
		Com_hp_intermediate = 36,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.midweight")]
		Com_hp_midweight = 37,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.stationery-heavyweight")]
		Com_hp_stationeryHeavyweight = 38,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.premium-presentation-matte")]
		Com_hp_premiumPresentationMatte = 39,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.extra-heavy")]
		Com_hp_extraHeavy = 40,

		[System.Runtime.Serialization.EnumMember(Value = "cardstock")]
		Cardstock = 41,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.cover-matte")]
		Com_hp_coverMatte = 42,

		[System.Runtime.Serialization.EnumMember(Value = "envelope")]
		Envelope = 43,

		[System.Runtime.Serialization.EnumMember(Value = "envelope-heavyweight")]
		EnvelopeHeavyweight = 44,

		[System.Runtime.Serialization.EnumMember(Value = "labels")]
		Labels = 45,

		[System.Runtime.Serialization.EnumMember(Value = "stationery-letterhead")]
		StationeryLetterhead = 46,

		[System.Runtime.Serialization.EnumMember(Value = "stationery-preprinted")]
		StationeryPreprinted = 47,

		[System.Runtime.Serialization.EnumMember(Value = "stationery-prepunched")]
		StationeryPrepunched = 48,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.specialty-glossy")]
		Com_hp_specialtyGlossy = 49,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.specialty-matte")]
		Com_hp_specialtyMatte = 50,

		[System.Runtime.Serialization.EnumMember(Value = "stationery-lightweight")]
		StationeryLightweight = 51,

		[System.Runtime.Serialization.EnumMember(Value = "stationery-heavyweight")]
		StationeryHeavyweight = 52,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.specialty-rubber-resistant")]
		Com_hp_specialtyRubberResistant = 53,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.specialty-blueprint")]
		Com_hp_specialtyBlueprint = 54,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.trifold-brochure-glossy-180gsm")]
		Com_hp_trifoldBrochureGlossy180gsm = 55,

		[System.Runtime.Serialization.EnumMember(Value = "stationery-colored")]
		StationeryColored = 56,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.rough")]
		Com_hp_rough = 57,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.recycled")]
		Com_hp_recycled = 58,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.matte-lightweight")]
		Com_hp_matteLightweight = 59,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.matte-intermediateweight")]
		Com_hp_matteIntermediateweight = 60,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.matte-midweight")]
		Com_hp_matteMidweight = 61,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.matte-heavyweight")]
		Com_hp_matteHeavyweight = 62,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.semi-gloss-brochure-midweight")]
		Com_hp_semiGlossBrochureMidweight = 63,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.glossy-brochure-midweight")]
		Com_hp_glossyBrochureMidweight = 64,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.glossy-brochure-heavyweight")]
		Com_hp_glossyBrochureHeavyweight = 65,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.glossy-trifold-heavyweight")]
		Com_hp_glossyTrifoldHeavyweight = 66,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.glossy-brochure-extraheavyweight")]
		Com_hp_glossyBrochureExtraheavyweight = 67,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.photographic")]
		Com_hp_photographic = 68,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.glossy-midweight")]
		Com_hp_glossyMidweight = 69,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.glossy-heavyweight")]
		Com_hp_glossyHeavyweight = 70,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.glossy-extraheavyweight")]
		Com_hp_glossyExtraheavyweight = 71,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.glossy-cardstock")]
		Com_hp_glossyCardstock = 72,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.rough-heavyweight")]
		Com_hp_roughHeavyweight = 73,

		[System.Runtime.Serialization.EnumMember(Value = "com.hp.tough")]
		Com_hp_tough = 74,

		[System.Runtime.Serialization.EnumMember(Value = "photographic-film")]
		PhotographicFilm = 75
	}

	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
	public enum OcrConfigOcrLanguage
	{

		[System.Runtime.Serialization.EnumMember(Value = "ar")]
		Ar = 0,

		[System.Runtime.Serialization.EnumMember(Value = "pt-BR")]
		PtBR = 1,

		[System.Runtime.Serialization.EnumMember(Value = "bg")]
		Bg = 2,

		[System.Runtime.Serialization.EnumMember(Value = "ca")]
		Ca = 3,

		[System.Runtime.Serialization.EnumMember(Value = "zh")]
		Zh = 4,

		[System.Runtime.Serialization.EnumMember(Value = "zh-cn")]
		ZhCn = 5,

		[System.Runtime.Serialization.EnumMember(Value = "zh-Hans")]
		ZhHans = 6,

		[System.Runtime.Serialization.EnumMember(Value = "zh-tw")]
		ZhTw = 7,

		[System.Runtime.Serialization.EnumMember(Value = "zh-Hant")]
		ZhHant = 8,

		[System.Runtime.Serialization.EnumMember(Value = "hr")]
		Hr = 9,

		[System.Runtime.Serialization.EnumMember(Value = "cs")]
		Cs = 10,

		[System.Runtime.Serialization.EnumMember(Value = "da")]
		Da = 11,

		[System.Runtime.Serialization.EnumMember(Value = "nl")]
		Nl = 12,

		[System.Runtime.Serialization.EnumMember(Value = "en-BR")]
		EnBR = 13,

		[System.Runtime.Serialization.EnumMember(Value = "en")]
		En = 14,

		[System.Runtime.Serialization.EnumMember(Value = "en-US")]
		EnUS = 15,

		[System.Runtime.Serialization.EnumMember(Value = "fi")]
		Fi = 16,

		[System.Runtime.Serialization.EnumMember(Value = "fr")]
		Fr = 17,

		[System.Runtime.Serialization.EnumMember(Value = "de")]
		De = 18,

		[System.Runtime.Serialization.EnumMember(Value = "el")]
		El = 19,

		[System.Runtime.Serialization.EnumMember(Value = "he")]
		He = 20,

		[System.Runtime.Serialization.EnumMember(Value = "hu")]
		Hu = 21,

		[System.Runtime.Serialization.EnumMember(Value = "id")]
		Id = 22,

		[System.Runtime.Serialization.EnumMember(Value = "it")]
		It = 23,

		[System.Runtime.Serialization.EnumMember(Value = "ja")]
		Ja = 24,

		[System.Runtime.Serialization.EnumMember(Value = "ko")]
		Ko = 25,

		[System.Runtime.Serialization.EnumMember(Value = "nb")]
		Nb = 26,

		[System.Runtime.Serialization.EnumMember(Value = "no")]
		No = 27,

		[System.Runtime.Serialization.EnumMember(Value = "nn")]
		Nn = 28,

		[System.Runtime.Serialization.EnumMember(Value = "pl")]
		Pl = 29,

		[System.Runtime.Serialization.EnumMember(Value = "pt")]
		Pt = 30,

		[System.Runtime.Serialization.EnumMember(Value = "ro")]
		Ro = 31,

		[System.Runtime.Serialization.EnumMember(Value = "ru")]
		Ru = 32,

		[System.Runtime.Serialization.EnumMember(Value = "sk")]
		Sk = 33,

		[System.Runtime.Serialization.EnumMember(Value = "sl")]
		Sl = 34,

		[System.Runtime.Serialization.EnumMember(Value = "es")]
		Es = 35,

		[System.Runtime.Serialization.EnumMember(Value = "sv")]
		Sv = 36,

		[System.Runtime.Serialization.EnumMember(Value = "tr")]
		Tr = 37,

		[System.Runtime.Serialization.EnumMember(Value = "lv")]
		Lv = 38,

		[System.Runtime.Serialization.EnumMember(Value = "lt")]
		Lt = 39,

		[System.Runtime.Serialization.EnumMember(Value = "et")]
		Et = 40,

		[System.Runtime.Serialization.EnumMember(Value = "Gaelic")]
		Gaelic = 41,

		[System.Runtime.Serialization.EnumMember(Value = "mi")]
		Mi = 42,

		[System.Runtime.Serialization.EnumMember(Value = "is")]
		Is = 43,

		[System.Runtime.Serialization.EnumMember(Value = "mt")]
		Mt = 44,

		[System.Runtime.Serialization.EnumMember(Value = "de-LU")]
		DeLU = 45,

		[System.Runtime.Serialization.EnumMember(Value = "auto_select")]
		auto_select = 46
	}

	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
	public enum PrintConfigPrintDuplex
	{

		[System.Runtime.Serialization.EnumMember(Value = "one-sided")]
		OneSided = 0,

		[System.Runtime.Serialization.EnumMember(Value = "two-sided-long-edge")]
		TwoSidedLongEdge = 1,

		[System.Runtime.Serialization.EnumMember(Value = "two-sided-short-edge")]
		TwoSidedShortEdge = 2,
	}

	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
	public enum RepositoryConfigType
	{

		[System.Runtime.Serialization.EnumMember(Value = "googledrive")]
		Googledrive = 0,

		[System.Runtime.Serialization.EnumMember(Value = "onedrive")]
		Onedrive = 1,

		[System.Runtime.Serialization.EnumMember(Value = "dropbox")]
		Dropbox = 2,

		[System.Runtime.Serialization.EnumMember(Value = "box")]
		Box = 3,

		[System.Runtime.Serialization.EnumMember(Value = "evernote")]
		Evernote = 4,

		[System.Runtime.Serialization.EnumMember(Value = "quickbooksonline")]
		Quickbooksonline = 5,
	}

	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.1.2.0 (Newtonsoft.Json v9.0.0.0)")]
	public enum VaultLinkRel
	{

		[System.Runtime.Serialization.EnumMember(Value = "first")]
		First = 0,

		[System.Runtime.Serialization.EnumMember(Value = "prev")]
		Prev = 1,

		[System.Runtime.Serialization.EnumMember(Value = "next")]
		Next = 2,

		[System.Runtime.Serialization.EnumMember(Value = "last")]
		Last = 3,

		[System.Runtime.Serialization.EnumMember(Value = "self")]
		Self = 4,

		[System.Runtime.Serialization.EnumMember(Value = "remove")]
		Remove = 5
	}
}
