/*
 * Wraps a language code and maps it to a display name through a static lookup table that is built
 * on first use. Each instance stores only the code it was given. Name and ToString lowercase that
 * code and look it up in the shared table, which the private Languages property fills once by
 * calling AddLanguages. IsValidLanguage checks only the shape of the code, so a code can pass that
 * test and still have no name, or have a name without passing it. Equality and hashing both use
 * the stored code as given, without lowercasing it.
 */
using System;
using System.Collections.Generic;

namespace quameVik.CoreFoundation
{
    /// <summary>
    /// An instance cannot change after construction: the code is set once and exposed read-only.
    /// Every derived value, such as the name or the validity, is recomputed from that code on each
    /// access rather than cached per instance.
    /// </summary>
    public class Language
    {
        /// <summary>
        /// Holds the code exactly as it was passed to the constructor, keeping its case and length.
        /// Nothing here validates or normalises it, so Name, IsValidLanguage, Equals and
        /// GetHashCode all see the raw value.
        /// </summary>
        private String languageID;

        /// <summary>
        /// Shared by every instance and null until the first read of Languages. After that it holds
        /// the full code-to-name table and is never cleared or rebuilt. The dictionary uses its
        /// default comparer, so keys match only with the same case; Name makes lookups
        /// case-insensitive by lowercasing the code first.
        /// </summary>
        private static Dictionary<String, String> languages;

        /// <summary>
        /// Accepts any string, including an unknown or malformed code, and does no checks. Callers
        /// who need a well-formed code must test IsValidLanguage or IsValidLanguageID themselves. A
        /// null code is stored as well, and later makes Name and IsValidLanguage throw
        /// NullReferenceException, because both call members on it.
        /// </summary>
        public Language(String languageID)
        {
            this.languageID = languageID;
        }

        /// <summary>
        /// Returns the stored code unchanged, so new Language("ENG").LanguageID is "ENG", not
        /// "eng". Callers comparing codes from this property must handle case themselves.
        /// </summary>
        public String LanguageID
        {
            get { return languageID; }
        }

        /// <summary>
        /// Returns the table's name for the code, or an empty string when the table has no entry.
        /// For example, "ENG" becomes "eng" and returns "English", while "xyz" is not a key and
        /// returns String.Empty.
        /// </summary>
        public String Name
        {
            get
            {
                // Reading Languages here builds the table the first time any instance asks for a
                // name. The code is lowercased twice, once for this test and once for the read,
                // and ToLower without arguments follows the current culture's casing rules.
                if (Languages.ContainsKey(languageID.ToLower()))
                {
                    return Languages[LanguageID.ToLower()];
                }

                // Unknown codes end here instead of throwing. As a result, ToString of an unlisted
                // code is an empty string too.
                return String.Empty;
            }
        }

        /// <summary>
        /// True when the stored code has the shape IsValidLanguageID requires. It does not consult
        /// the table, so a well-formed code with no entry is still reported as valid.
        /// </summary>
        public Boolean IsValidLanguage
        {
            get
            {
                // Delegates to the static check with the raw stored code. Reading this property
                // never builds the lookup table.
                return IsValidLanguageID(languageID);
            }
        }

        /// <summary>
        /// Returns true only when the string has exactly three characters and each one is a letter.
        /// Char.IsLetter accepts any Unicode letter of either case, so "ENG", "eng" and "ñáé" all
        /// pass, while "en1" and "en" fail. The argument must not be null: Length is read first and
        /// throws on a null reference.
        /// </summary>
        public static Boolean IsValidLanguageID(String Language)
        {
            // Testing the length first means the loop below runs at most three times. It also
            // means an empty string returns false here before any character is read.
            if (Language.Length != 3)
            {
                return false;
            }
            
            // Stops at the first character that is not a letter. With the length already fixed at
            // three, getting past this loop means all three characters are letters.
            foreach (Char c in Language)
            {
                if (!Char.IsLetter(c))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the table on first read: it assigns a new empty dictionary to the static field,
        /// then calls AddLanguages, which writes to that field directly. The assignment must come
        /// first, since AddLanguages adds to the field and would otherwise dereference null. Every
        /// later read returns the same instance.
        /// </summary>
        private static Dictionary<String, String> Languages
        {
            get
            {
                if (languages == null)
                {
                    languages = new Dictionary<String, String>();
                    // If AddLanguages throws partway through, the field already holds the partly
                    // filled dictionary. Later reads then skip the build and see only the entries
                    // added before the failure.
                    AddLanguages();
                }
                return languages;
            }
        }

        /// <summary>
        /// Fills the static dictionary with code-to-name pairs, one Add call per pair. It relies on
        /// the field already holding a dictionary, which only the Languages getter arranges, and
        /// the getter calls it once. Dictionary.Add throws ArgumentException for a key that is
        /// already present, so a new line repeating an existing key would make the build fail on
        /// first use.
        /// </summary>
        private static void AddLanguages()
        {
            languages.Add("", "");
            languages.Add("aar", "Afar");
            languages.Add("abk", "Abkhazian");
            languages.Add("ace", "Achinese");
            languages.Add("ach", "Acoli");
            languages.Add("ada", "Adangme");
            languages.Add("afh", "Afrihili");
            languages.Add("afr", "Afrikaans");
            languages.Add("afa", "Afro-Asiatic");
            languages.Add("aka", "Akan ");
            languages.Add("akk", "Akkadian");
            languages.Add("ale", "Aleut");
            languages.Add("alg", "Algonquian");
            // Entries need not follow the alphabetical order of codes or names. Lookups go through
            // the dictionary's hashing, so the position of a line has no effect on any result.
            languages.Add("tut", "Altaic");
            languages.Add("amh", "Amharic");
            languages.Add("anp", "Angika");
            languages.Add("apa", "Apache");
            languages.Add("ara", "Arabic");
            languages.Add("arg", "Aragonese");
            languages.Add("arp", "Arapaho");
            languages.Add("arw", "Arawak");
            languages.Add("hye", "Armenian");
            languages.Add("rup", "Aromanian");
            languages.Add("art", "Artificial");
            languages.Add("asm", "Assamese");
            languages.Add("ast", "Asturian");
            languages.Add("ath", "Athapascan");
            languages.Add("aus", "Australian");
            languages.Add("map", "Austronesian");
            languages.Add("ava", "Avaric");
            languages.Add("ave", "Avestan");
            languages.Add("awa", "Awadhi");
            languages.Add("aym", "Aymara");
            languages.Add("aze", "Azeri");
            languages.Add("ban", "Balinese");
            languages.Add("bat", "Baltic");
            languages.Add("bal", "Baluchi");
            languages.Add("bam", "Bambara");
            languages.Add("bai", "Bamileke");
            languages.Add("bad", "Banda");
            languages.Add("bnt", "Bantu");
            languages.Add("bas", "Basa");
            languages.Add("bak", "Bashkir");
            languages.Add("eus", "Basque");
            languages.Add("btk", "Batak");
            languages.Add("bej", "Beja");
            languages.Add("bel", "Belarusian");
            languages.Add("bem", "Bemba");
            languages.Add("ben", "Bengali");
            languages.Add("her", "Herero");
            languages.Add("bqc", "Bik");
            languages.Add("bin", "Bini");
            languages.Add("bjn", "Banjar");
            languages.Add("kdh", "Tamashek");
            languages.Add("bos", "Bosnian");
            languages.Add("bra", "Braj");
            languages.Add("bre", "Breton");
            languages.Add("bug", "Bugis");
            languages.Add("bul", "Bulgarian");
            languages.Add("bua", "Buriat");
            languages.Add("mya", "Burmese");
            languages.Add("byn", "Blin");
            languages.Add("cad", "caddo");
            languages.Add("cat", "Catalan");
            languages.Add("cau", "Caucasian");
            languages.Add("ceb", "Cebuano");
            languages.Add("cel", "Celtic");
            languages.Add("tzm", "Berber");
            languages.Add("cha", "Chamorro");
            languages.Add("chb", "Chibcha");
            languages.Add("che", "Chechen");
            languages.Add("chg", "Chagatai");
            languages.Add("chk", "Chuukese");
            languages.Add("chn", "Chinook Jargon");
            languages.Add("cho", "Choctaw");
            languages.Add("chp", "Chipewyan");
            languages.Add("cht", "Cherokee");
            languages.Add("chu", "Church Slavic");
            languages.Add("chv", "Chuvash");
            languages.Add("chy", "Cheyenne");
            languages.Add("zho", "Chinese");
            languages.Add("cmc", "Chamic");
            languages.Add("xcl", "Classical Armenian");
            languages.Add("cop", "Coptic");
            languages.Add("cor", "Cornish");
            languages.Add("cos", "Corsican");
            languages.Add("cpe", "English-based");
            languages.Add("cpf", "French-based");
            languages.Add("cpp", "Portuguese-based");
            languages.Add("cre", "Cree");
            languages.Add("crh", "Crimean Turkish");
            languages.Add("crp", "Creoles and Pidgins");
            languages.Add("csb", "Kashubian");
            languages.Add("cus", "Cushitic");
            languages.Add("ces", "Czech");
            languages.Add("dak", "Dakota");
            languages.Add("dan", "Danish");
            languages.Add("dar", "Dargwa");
            languages.Add("day", "Dayak");
            languages.Add("del", "Delaware");
            languages.Add("den", "Slave");
            languages.Add("dgr", "Dogrib");
            languages.Add("din", "Dinka");
            languages.Add("div", "Divehi");
            languages.Add("doi", "Dogri");
            languages.Add("dra", "Dravidian");
            languages.Add("dsb", "Lower Sorbian");
            languages.Add("dua", "Duala");
            languages.Add("dum", "Dutch, Middle");
            languages.Add("nld", "Dutch");
            languages.Add("dyu", "Dyula");
            languages.Add("dzo", "Dzongkha");
            languages.Add("frs", "East Frisian");
            languages.Add("efi", "Efik");
            languages.Add("egy", "Egyptian");
            languages.Add("eka", "Ekajuk");
            languages.Add("elx", "Elamite");
            languages.Add("eng", "English");
            languages.Add("enm", "English, Middle");
            languages.Add("ang", "English, Old");
            languages.Add("myv", "Erzya");
            languages.Add("epo", "Esperanto");
            languages.Add("est", "Estonian");
            languages.Add("ewe", "Ewe");
            languages.Add("ewo", "Ewondo");
            languages.Add("fan", "Fang");
            languages.Add("fat", "Fanti");
            languages.Add("fao", "Faroese");
            languages.Add("fas", "Persian");
            languages.Add("fij", "Fijian");
            languages.Add("fil", "Filipino");
            languages.Add("fin", "Finnish");
            languages.Add("fiu", "Finno-Ugrian");
            languages.Add("fon", "Fon");
            languages.Add("fra", "French");
            languages.Add("frm", "French, Middle");
            languages.Add("fro", "French, Old");
            languages.Add("fur", "Friulian");
            languages.Add("ful", "Fulah");
            // This code and "fij" map to the same name, as "kdh" and "tmh" do further down. The
            // table therefore works only from code to name, and a name cannot be turned back into
            // a single code with it.
            languages.Add("fyn", "Fijian");
            languages.Add("gaa", "Ga");
            languages.Add("glg", "Galician");
            languages.Add("lug", "Ganda");
            languages.Add("gay", "Gayo");
            languages.Add("gba", "Gbaya");
            languages.Add("gez", "Ethiopic");
            languages.Add("gil", "Gilbertese");
            languages.Add("gla", "Scottish Gaelic");
            languages.Add("gle", "Irish");
            languages.Add("glv", "Manx");
            languages.Add("kat", "Georgian");
            languages.Add("deu", "German");
            languages.Add("goh", "High German, Old");
            languages.Add("gon", "Gondi");
            languages.Add("gor", "Gorontalo");
            languages.Add("got", "Gothic");
            languages.Add("grb", "Grebo");
            languages.Add("grc", "Greek, Ancient");
            languages.Add("ell", "Greek");
            languages.Add("kal", "Greenlandic");
            languages.Add("grn", "Guarani");
            languages.Add("gsw", "German Swiss");
            languages.Add("guj", "Gujarati");
            languages.Add("gwi", "Gwich´in");
            languages.Add("hai", "Haida");
            languages.Add("hat", "Haitian");
            languages.Add("hau", "Hausa");
            languages.Add("haw", "Hawaiian");
            languages.Add("heb", "Hebrew");
            languages.Add("hij", "Hijri Calendar");
            // This key has four letters. An instance built with it gets "North Frisian" from Name,
            // but IsValidLanguage returns false, because the two properties are checked
            // independently.
            languages.Add("west", "North Frisian");
            languages.Add("hil", "Hiligaynon");
            languages.Add("hin", "Hindi");
            languages.Add("hmn", "Hmong");
            languages.Add("hoc", "Ho");
            languages.Add("hrv", "Croatian");
            languages.Add("hsb", "Upper Sorbian");
            languages.Add("hun", "Hungarian");
            languages.Add("hup", "Hupa");
            languages.Add("iba", "Iban");
            languages.Add("ibo", "Igbo");
            languages.Add("isl", "Icelandic");
            languages.Add("ido", "Ido");
            languages.Add("iii", "Sichuan Yi");
            languages.Add("ijo", "Ijo");
            languages.Add("iku", "Inuktitut");
            languages.Add("ile", "Interlingue");
            languages.Add("ilo", "Iloko");
            languages.Add("ina", "Interlingua");
            languages.Add("inc", "Indic");
            languages.Add("ind", "Indonesian");
            languages.Add("ine", "Indo-European");
            languages.Add("ipk", "Inupiat");
            languages.Add("ira", "Iranian");
            languages.Add("iro", "Iroquoian");
            languages.Add("ita", "Italian");
            languages.Add("jav", "Javanese");
            languages.Add("jbo", "Lojban");
            languages.Add("jpn", "Japanese");
            languages.Add("jpr", "Judeo-Persian");
            languages.Add("jrb", "Judeo-Arabic");
            languages.Add("kaa", "Kara-Kalpak");
            languages.Add("kab", "Kabyle");
            languages.Add("kac", "Kachin");
            languages.Add("kam", "Kamba");
            languages.Add("kan", "Kannada");
            languages.Add("kau", "Kanuri");
            languages.Add("kas", "Kashmiri");
            languages.Add("kok", "Konkani");
            languages.Add("kar", "Karen");
            languages.Add("krc", "Karachay-Balkar");
            languages.Add("kaw", "Kawi");
            languages.Add("kaz", "Kazakh");
            languages.Add("kha", "Khasi");
            languages.Add("khi", "Khoisan");
            languages.Add("khm", "Khmer");
            languages.Add("khn", "Khond");
            languages.Add("khw", "Khowar");
            languages.Add("kho", "Khotanese");
            languages.Add("kik", "Kikuyu");
            languages.Add("kin", "Kinyarwanda");
            languages.Add("kir", "Kirghiz");
            languages.Add("kiu", "Kirmanjki");
            languages.Add("kmb", "Kimbundu");
            languages.Add("kom", "Komi");
            languages.Add("kon", "Kongo");
            languages.Add("knc", "Kanuri");
            languages.Add("kor", "Korean");
            languages.Add("kos", "Kosraean");
            languages.Add("kpe", "Kpelle");
            languages.Add("kro", "Kru");
            languages.Add("kua", "Kuanyama");
            languages.Add("kum", "Kumyk");
            languages.Add("kur", "Kurdish");
            languages.Add("kut", "Kutenai");
            languages.Add("ksf", "Bafia");
            languages.Add("lad", "Ladino");
            languages.Add("lam", "Lamba");
            languages.Add("lao", "Lao");
            languages.Add("lat", "Latin");
            languages.Add("lav", "Latvian");
            languages.Add("lez", "Lezghian");
            languages.Add("lfn", "Lingua Franca Nova");
            languages.Add("lim", "Limburgan");
            languages.Add("lin", "Lingala");
            languages.Add("lit", "Lithuanian");
            languages.Add("lol", "Mongo");
            languages.Add("loz", "Lozi");
            languages.Add("ltz", "Luxembourgish");
            languages.Add("lua", "Luba-Lulua");
            languages.Add("lub", "Luba-Katanga");
            languages.Add("lui", "Luiseno");
            languages.Add("lun", "Lunda");
            languages.Add("luo", "Luo");
            languages.Add("lus", "Lushai");
            languages.Add("mac", "Macedonian");
            languages.Add("mad", "Madurese");
            languages.Add("mag", "Magahi");
            languages.Add("mah", "Marshallese");
            languages.Add("mai", "Maithili");
            languages.Add("mak", "Makasar");
            languages.Add("mal", "Malayalam");
            languages.Add("man", "Mandingo");
            languages.Add("mri", "Maori");
            languages.Add("mar", "Marathi");
            languages.Add("chm", "Mari");
            languages.Add("mas", "Masai");
            languages.Add("may", "Malay");
            languages.Add("mdf", "Moksha");
            languages.Add("mdr", "Mandar");
            languages.Add("men", "Mende");
            languages.Add("mga", "Irish, Middle");
            languages.Add("mic", "Mi'kmaq");
            languages.Add("min", "Minangkabau");
            languages.Add("mis", "Uncoded");
            languages.Add("mkh", "Mon-Khmer");
            languages.Add("mlg", "Malagasy");
            languages.Add("mlt", "Maltese");
            languages.Add("mnc", "Manchu");
            languages.Add("mni", "Manipuri");
            languages.Add("mno", "Manobo");
            languages.Add("moh", "Mohawk");
            languages.Add("mon", "Mongolian");
            languages.Add("mos", "Mossi");
            languages.Add("mkd", "Macedonian");
            languages.Add("mul", "Multiple");
            languages.Add("mun", "Munda");
            languages.Add("mus", "Creek");
            languages.Add("mwl", "Mirandese");
            languages.Add("mwr", "Marwari");
            languages.Add("myn", "Mayan");
            languages.Add("nah", "Nahuatl");
            languages.Add("nai", "North American Indian");
            languages.Add("nap", "Neapolitan");
            languages.Add("nau", "Nauru");
            languages.Add("nav", "Navajo");
            languages.Add("nbl", "Ndebele, South");
            languages.Add("nde", "Ndebele, North");
            languages.Add("ndo", "Ndonga");
            languages.Add("nds", "Low German");
            languages.Add("nep", "Nepali");
            languages.Add("new", "Nepal Bhasa");
            languages.Add("nia", "Nias");
            languages.Add("nic", "Niger-Kordofanian");
            languages.Add("niu", "Niuean");
            languages.Add("nno", "Norwegian Nynorsk");
            languages.Add("nnh", "Ngiemboon");
            languages.Add("nob", "Norwegian Bokmål");
            languages.Add("non", "Norse, Old");
            languages.Add("nor", "Norwegian");
            languages.Add("nqo", "NKo");
            languages.Add("nso", "Pedi");
            languages.Add("nub", "Nubian");
            languages.Add("nus", "Nuer");
            languages.Add("nwc", "Classical Newari");
            languages.Add("nyn", "Nyankole");
            languages.Add("nym", "Nyamwezi");
            languages.Add("nya", "Chichewa");
            languages.Add("nyo", "Nyoro");
            languages.Add("nzi", "Nzima");
            languages.Add("oci", "Occitan");
            languages.Add("oji", "Ojibwa");
            languages.Add("ori", "Oriya");
            languages.Add("orm", "Oromo");
            languages.Add("osa", "Osage");
            languages.Add("oss", "Ossetian");
            languages.Add("osp", "Old Spanish");
            languages.Add("ota", "Turkish; Ottoman");
            languages.Add("pal", "Pahlavi");
            languages.Add("pau", "Palauan");
            languages.Add("peo", "Persian, Old");
            languages.Add("phi", "Philippine");
            languages.Add("phn", "Phoenician");
            languages.Add("pli", "Pali");
            languages.Add("pam", "Kapampangan");
            languages.Add("pag", "Pangasinan");
            languages.Add("pan", "Eastern Punjabi");
            languages.Add("pap", "Papiamento");
            languages.Add("pon", "Pohnpeian");
            languages.Add("pol", "Polish");
            languages.Add("por", "Portuguese");
            languages.Add("pra", "Prakrit");
            languages.Add("pro", "Old Occitan"); 
            languages.Add("prs", "Dari");
            languages.Add("pus", "Pushto");
            // This key has seven characters and contains a hyphen. Name returns its text only for
            // an ID that lowercases to exactly this string, and IsValidLanguageID rejects such an
            // ID because of its length.
            languages.Add("qaa-qtz", "Reserved for local use");
            languages.Add("que", "Quechua");
            languages.Add("raj", "Rajasthani");
            languages.Add("rap", "Rapanui");
            languages.Add("rar", "Rarotongan");
            // Unlike the hyphenated key above, this one has three letters, so an instance with
            // this code both passes IsValidLanguage and has a name.
            languages.Add("qtz", "Reserved for local use");
            languages.Add("roa", "Romance");
            languages.Add("roh", "Romansh");
            languages.Add("rom", "Romany");
            languages.Add("ron", "Romanian");
            languages.Add("run", "Rundi");
            languages.Add("rus", "Russian");
            languages.Add("sad", "Sandawe");
            languages.Add("sag", "Sango");
            languages.Add("sah", "Yakut");
            languages.Add("sai", "South American Indian");
            languages.Add("sal", "Salishan");
            languages.Add("sam", "Samaritan Aramaic");
            languages.Add("san", "Sanskrit");
            languages.Add("sas", "Sasak");
            languages.Add("sat", "Santali");
            languages.Add("sba", "Ngambay");
            languages.Add("sbe", "Sambe");
            languages.Add("sco", "Scots");
            languages.Add("scn", "Sicilian");
            languages.Add("sel", "Selkup");
            languages.Add("sem", "Semitic");
            languages.Add("sga", "Irish, Old");
            languages.Add("sgn", "Sign Languages");
            languages.Add("shn", "Shan");
            languages.Add("sid", "Sidamo");
            languages.Add("sin", "Sinhala");
            languages.Add("sit", "Sino-Tibetan");
            languages.Add("sla", "Slavic");
            languages.Add("slk", "Slovak");
            languages.Add("slv", "Slovenian");
            languages.Add("sma", "Southern Sami");
            languages.Add("sme", "Northern Sami");
            languages.Add("smj", "Lule Sami");
            languages.Add("smi", "Sami");
            languages.Add("smn", "Inari Sami");
            languages.Add("smo", "Samoan");
            languages.Add("sms", "Skolt Sami");
            languages.Add("sna", "Shona");
            languages.Add("snd", "Sindhi");
            languages.Add("snk", "soninke");
            languages.Add("sog", "Sogdian");
            languages.Add("som", "Somali");
            languages.Add("son", "Songhai");
            languages.Add("sot", "Sotho, Southern");
            languages.Add("spa", "Spanish");
            languages.Add("sqi", "Albanian");
            languages.Add("srd", "Sardinian");
            languages.Add("srn", "Sranan Tongo");
            languages.Add("srp", "Serbian");
            languages.Add("srr", "Serer");
            languages.Add("ssa", "Nilo-Saharan");
            languages.Add("ssw", "Swati");
            languages.Add("suk", "Sukuma");
            languages.Add("sun", "Sundanese");
            languages.Add("sus", "Susu");
            languages.Add("sux", "Sumerian");
            languages.Add("swa", "Swahili");
            languages.Add("swe", "Swedish");
            languages.Add("syc", "Classical Syriac");
            languages.Add("syr", "Syriac");
            languages.Add("tah", "Tahitian");
            languages.Add("tai", "Tai");
            languages.Add("tam", "Tamil");
            languages.Add("tat", "Tatar");
            languages.Add("tel", "Telugu");
            languages.Add("tem", "Timne");
            languages.Add("ter", "Tereno");
            languages.Add("tet", "Tetum");
            languages.Add("tgk", "Tajik");
            languages.Add("tgl", "Tagalog");
            languages.Add("tha", "Thai");
            languages.Add("bis", "Bislama");
            languages.Add("bod", "Tibetan");
            languages.Add("tig", "Tigre");
            languages.Add("tir", "Tigrinya");
            languages.Add("tiv", "Tiv");
            languages.Add("tkl", "Tokelau");
            languages.Add("tlh", "Klingon");
            languages.Add("tli", "Tlingit");
            languages.Add("tmh", "Tamashek");
            languages.Add("tog", "Tonga");
            languages.Add("ton", "Tongan");
            languages.Add("tpi", "Tok Pisin");
            languages.Add("tsi", "Tsimshian");
            languages.Add("tsn", "Tswana");
            languages.Add("tso", "Tso");
            languages.Add("tkM", "Turkmen");
            languages.Add("tum", "Tumbuka");
            languages.Add("tuk", "Turkish");
            languages.Add("tur", "Turkish");
            languages.Add("tuv", "Tuvinian");
            languages.Add("tvl", "Tuvalu");
            languages.Add("twi", "Twi");
            languages.Add("tyv", "Tuvinian");
            languages.Add("udm", "Udmurt");
            languages.Add("uga", "Ugaritic");
            languages.Add("uig", "Uighur");
            languages.Add("ukr", "Ukrainian");
            languages.Add("umb", "Umbundu");
            languages.Add("und", "Undetermined");
            languages.Add("urd", "Urdu");
            languages.Add("uzb", "Uzbek");
            languages.Add("vai", "Vai");
            languages.Add("ven", "Venda");
            languages.Add("vie", "Vietnamese");
            languages.Add("vol", "Volapük");
            languages.Add("vot", "Votic");
            languages.Add("wak", "Wakashan");
            languages.Add("wal", "Walamo");
            languages.Add("war", "Waray");
            languages.Add("was", "Washo");
            languages.Add("wen", "Sorbian");
            languages.Add("wln", "Walloon");
            languages.Add("wol", "Wolof");
            languages.Add("xal", "Kalmyk");
            languages.Add("xho", "Xhosa");
            languages.Add("yao", "Yao");
            languages.Add("yap", "Yapese");
            languages.Add("yii", "Yiddish");
            languages.Add("yor", "Yoruba");
            languages.Add("ypk", "Yupik");
            languages.Add("znd", "Zande");
            languages.Add("zap", "Zapotec");
            languages.Add("zen", "Zenaga");
            languages.Add("zha", "Zhuang");
            languages.Add("zul", "Zulu");
            languages.Add("zun", "Zuni");
            // Each entry is a plain key and name. Nothing in the class treats codes such as this
            // one, "und" or "mul" differently from any other entry.
            languages.Add("zxx", "No linguistic content");
            languages.Add("zza", "Zaza");
        }

        /// <summary>
        /// Two instances are equal only when their runtime types match exactly and their stored
        /// codes are identical strings, case included. So new Language("eng") equals another new
        /// Language("eng"), but not new Language("ENG"), even though both have the Name "English".
        /// Because of the type test, an instance of a derived type never equals an instance of this
        /// class.
        /// </summary>
        public override bool Equals(object obj)
        {
            // GetType is called on the argument before any other check, so callers must not pass
            // null. A null argument throws NullReferenceException here instead of returning false.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            // String equality with == compares contents ordinally, so case matters. Two instances
            // whose codes are both null compare equal, which GetHashCode keeps consistent by
            // giving null a fixed hash.
            return ((Language)obj).languageID == this.languageID;
        }

        /// <summary>
        /// Derives the hash from the code, so instances that are equal share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            // A null code hashes to 0 rather than throwing. The hash is case-sensitive like
            // Equals, so "eng" and "ENG" may hash differently, which is allowed because they are
            // also unequal.
            return languageID == null ? 0 : languageID.GetHashCode();
        }

        public override string ToString()
        {
            // Returns the looked-up name, so printing an instance with an unlisted or malformed
            // code gives an empty string. With a null code, the exception from Name propagates out
            // of ToString.
            return this.Name;
        }
    }
}
