/*
 * Holds all the interface text for one language as string properties that XmlSerializer fills from
 * an XML file whose root element is named language. The class has no logic of its own. The
 * serializer builds an instance through the implicit parameterless constructor, then stores the
 * text of each child element of the root in the property whose XmlElement attribute names that
 * element. Properties whose element is absent from the file keep their default of null. The
 * element names in the attributes, not the C# property names, are the contract every language file
 * must follow. A new language therefore needs a file that uses the same element names with
 * translated text.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Windows;

namespace PlatinumView
{
    /*-----------------------------------------------------------------------------------------------------
    * This class is a representation of a xml language file
    * This xml file contains all the words of the interface in one language
    * A language can be added in the interface if we add all the translations in a new xml file
    * ----------------------------------------------------------------------------------------------------*/
    [XmlRoot("language")]
    public class LangModel
    {
        #region error messages
        /// <summary>
        /// First of the numbered generator error keys. Each property reads one direct child of the
        /// language element whose name matches its attribute string exactly. Because the attribute
        /// fixes that name, renaming the C# property leaves existing language files working.
        /// Changing the attribute string breaks the link for every file that still uses the old
        /// name. XmlSerializer only fills public properties that have both a getter and a setter,
        /// which is why none of these is read-only.
        /// </summary>
        [XmlElement("geneError1")]
        public string geneError1 { get; set; }

        /// <summary>
        /// The serializer compares whole element names, so geneError2, geneError20 and geneError200
        /// are three unrelated keys, with no prefix or numeric link between them. A file that
        /// supplies only geneError2 leaves the other two null.
        /// </summary>
        [XmlElement("geneError2")]
        public string geneError2 { get; set; }

        [XmlElement("geneError3")]
        public string geneError3 { get; set; }

        [XmlElement("geneError4")]
        public string geneError4 { get; set; }

        [XmlElement("geneError5")]
        public string geneError5 { get; set; }

        [XmlElement("geneError6")]
        public string geneError6 { get; set; }

        [XmlElement("geneError7")]
        public string geneError7 { get; set; }

        [XmlElement("geneError8")]
        public string geneError8 { get; set; }

        [XmlElement("geneError9")]
        public string geneError9 { get; set; }

        /// <summary>
        /// Example of a missing key: a language file that contains geneError10 but not geneError11
        /// still deserializes. geneError10 receives its text and geneError11 stays null. Nothing in
        /// this class falls back to another language's text when a key is missing.
        /// </summary>
        [XmlElement("geneError10")]
        public string geneError10 { get; set; }

        [XmlElement("geneError11")]
        public string geneError11 { get; set; }

        [XmlElement("geneError12")]
        public string geneError12 { get; set; }

        [XmlElement("geneError13")]
        public string geneError13 { get; set; }

        [XmlElement("geneError14")]
        public string geneError14 { get; set; }

        [XmlElement("geneError15")]
        public string geneError15 { get; set; }

        [XmlElement("geneError16")]
        public string geneError16 { get; set; }

        [XmlElement("geneError17")]
        public string geneError17 { get; set; }

        [XmlElement("geneError18")]
        public string geneError18 { get; set; }

        [XmlElement("geneError19")]
        public string geneError19 { get; set; }

        /// <summary>
        /// Element content is read as a single plain string. Line breaks, quotes or angle brackets
        /// in a message must be written as text or as XML character references inside the element,
        /// not as nested elements.
        /// </summary>
        [XmlElement("geneError20")]
        public string geneError20 { get; set; }

        [XmlElement("geneError21")]
        public string geneError21 { get; set; }

        [XmlElement("geneError22")]
        public string geneError22 { get; set; }

        [XmlElement("geneError23")]
        public string geneError23 { get; set; }

        [XmlElement("geneError24")]
        public string geneError24 { get; set; }

        [XmlElement("geneError25")]
        public string geneError25 { get; set; }

        [XmlElement("geneError26")]
        public string geneError26 { get; set; }

        [XmlElement("geneError27")]
        public string geneError27 { get; set; }

        [XmlElement("geneError28")]
        public string geneError28 { get; set; }

        [XmlElement("geneError29")]
        public string geneError29 { get; set; }

        [XmlElement("geneError30")]
        public string geneError30 { get; set; }

        [XmlElement("geneError31")]
        public string geneError31 { get; set; }

        [XmlElement("geneError32")]
        public string geneError32 { get; set; }

        [XmlElement("geneError33")]
        public string geneError33 { get; set; }

        [XmlElement("geneError34")]
        public string geneError34 { get; set; }

        [XmlElement("geneError35")]
        public string geneError35 { get; set; }

        [XmlElement("geneError36")]
        public string geneError36 { get; set; }

        [XmlElement("geneError37")]
        public string geneError37 { get; set; }

        [XmlElement("geneError38")]
        public string geneError38 { get; set; }

        [XmlElement("geneError39")]
        public string geneError39 { get; set; }

        [XmlElement("geneError40")]
        public string geneError40 { get; set; }

        [XmlElement("geneError41")]
        public string geneError41 { get; set; }

        [XmlElement("geneError42")]
        public string geneError42 { get; set; }

        [XmlElement("geneError43")]
        public string geneError43 { get; set; }

        [XmlElement("geneError44")]
        public string geneError44 { get; set; }

        [XmlElement("geneError45")]
        public string geneError45 { get; set; }

        [XmlElement("geneError46")]
        public string geneError46 { get; set; }

        [XmlElement("geneError47")]
        public string geneError47 { get; set; }

        [XmlElement("geneError48")]
        public string geneError48 { get; set; }

        [XmlElement("geneError49")]
        public string geneError49 { get; set; }

        [XmlElement("geneError50")]
        public string geneError50 { get; set; }

        [XmlElement("geneError51")]
        public string geneError51 { get; set; }

        [XmlElement("geneError52")]
        public string geneError52 { get; set; }

        [XmlElement("geneError53")]
        public string geneError53 { get; set; }

        [XmlElement("geneError54")]
        public string geneError54 { get; set; }

        [XmlElement("geneError55")]
        public string geneError55 { get; set; }

        [XmlElement("geneError56")]
        public string geneError56 { get; set; }

        [XmlElement("geneError57")]
        public string geneError57 { get; set; }

        [XmlElement("geneError58")]
        public string geneError58 { get; set; }

        [XmlElement("geneError59")]
        public string geneError59 { get; set; }

        [XmlElement("geneError60")]
        public string geneError60 { get; set; }

        [XmlElement("geneError61")]
        public string geneError61 { get; set; }

        [XmlElement("geneError62")]
        public string geneError62 { get; set; }

        [XmlElement("geneError63")]
        public string geneError63 { get; set; }

        [XmlElement("geneError64")]
        public string geneError64 { get; set; }

        [XmlElement("geneError65")]
        public string geneError65 { get; set; }

        [XmlElement("geneError66")]
        public string geneError66 { get; set; }

        /// <summary>
        /// After geneError67 the series resumes at geneError70; no geneError68 or geneError69
        /// property is declared. An element with one of those names in a language file matches
        /// nothing here. XmlSerializer skips it, raising its UnknownElement event, and the rest of
        /// the file still loads.
        /// </summary>
        [XmlElement("geneError67")]
        public string geneError67 { get; set; }

        [XmlElement("geneError70")]
        public string geneError70 { get; set; }

        [XmlElement("geneError71")]
        public string geneError71 { get; set; }

        [XmlElement("geneError72")]
        public string geneError72 { get; set; }

        [XmlElement("geneError73")]
        public string geneError73 { get; set; }

        [XmlElement("geneError74")]
        public string geneError74 { get; set; }

        [XmlElement("geneError75")]
        public string geneError75 { get; set; }

        /// <summary>
        /// The generator error keys continue in a separate block starting at 100. The numbers are
        /// only part of the element name string; the serializer gives them no arithmetic meaning,
        /// so the jump from 75 to 100 has no effect on loading.
        /// </summary>
        [XmlElement("geneError100")]
        public string geneError100 { get; set; }

        [XmlElement("geneError101")]
        public string geneError101 { get; set; }

        [XmlElement("geneError102")]
        public string geneError102 { get; set; }

        [XmlElement("geneError103")]
        public string geneError103 { get; set; }

        [XmlElement("geneError104")]
        public string geneError104 { get; set; }

        [XmlElement("geneError105")]
        public string geneError105 { get; set; }

        /// <summary>
        /// A third numbered block of generator error keys, running from 200 through 225 without
        /// gaps. As with the earlier blocks, the position of these declarations in the class has no
        /// bearing on where the matching elements must sit inside the language element.
        /// </summary>
        [XmlElement("geneError200")]
        public string geneError200 { get; set; }

        [XmlElement("geneError201")]
        public string geneError201 { get; set; }

        [XmlElement("geneError202")]
        public string geneError202 { get; set; }

        [XmlElement("geneError203")]
        public string geneError203 { get; set; }

        [XmlElement("geneError204")]
        public string geneError204 { get; set; }

        [XmlElement("geneError205")]
        public string geneError205 { get; set; }

        [XmlElement("geneError206")]
        public string geneError206 { get; set; }

        [XmlElement("geneError207")]
        public string geneError207 { get; set; }

        [XmlElement("geneError208")]
        public string geneError208 { get; set; }

        [XmlElement("geneError209")]
        public string geneError209 { get; set; }

        [XmlElement("geneError210")]
        public string geneError210 { get; set; }

        [XmlElement("geneError211")]
        public string geneError211 { get; set; }

        /// <summary>
        /// Adding a new numbered message needs both a new property here and a matching element in
        /// each language file. A file that lacks the element loads, but leaves the new property
        /// null for that language.
        /// </summary>
        [XmlElement("geneError212")]
        public string geneError212 { get; set; }

        [XmlElement("geneError213")]
        public string geneError213 { get; set; }

        [XmlElement("geneError214")]
        public string geneError214 { get; set; }

        [XmlElement("geneError215")]
        public string geneError215 { get; set; }

        [XmlElement("geneError216")]
        public string geneError216 { get; set; }

        [XmlElement("geneError217")]
        public string geneError217 { get; set; }

        [XmlElement("geneError218")]
        public string geneError218 { get; set; }

        [XmlElement("geneError219")]
        public string geneError219 { get; set; }

        [XmlElement("geneError220")]
        public string geneError220 { get; set; }

        [XmlElement("geneError221")]
        public string geneError221 { get; set; }

        [XmlElement("geneError222")]
        public string geneError222 { get; set; }

        [XmlElement("geneError223")]
        public string geneError223 { get; set; }

        [XmlElement("geneError224")]
        public string geneError224 { get; set; }

        [XmlElement("geneError225")]
        public string geneError225 { get; set; }

        /// <summary>
        /// The geneIQError keys form a family separate from geneError. Element matching is
        /// case-sensitive, so an element spelled with different capitals, such as a lower-case q,
        /// would not fill any of these properties and would be skipped as unknown.
        /// </summary>
        [XmlElement("geneIQError1")]
        public string geneIQError1 { get; set; }

        [XmlElement("geneIQError2")]
        public string geneIQError2 { get; set; }

        [XmlElement("geneIQError3")]
        public string geneIQError3 { get; set; }

        [XmlElement("geneIQError4")]
        public string geneIQError4 { get; set; }

        [XmlElement("geneIQError5")]
        public string geneIQError5 { get; set; }

        [XmlElement("geneIQError6")]
        public string geneIQError6 { get; set; }

        [XmlElement("geneIQError7")]
        public string geneIQError7 { get; set; }

        [XmlElement("geneIQError8")]
        public string geneIQError8 { get; set; }

        [XmlElement("geneIQError9")]
        public string geneIQError9 { get; set; }

        [XmlElement("geneIQError10")]
        public string geneIQError10 { get; set; }

        [XmlElement("geneIQError11")]
        public string geneIQError11 { get; set; }

        [XmlElement("geneIQError12")]
        public string geneIQError12 { get; set; }

        [XmlElement("geneIQError13")]
        public string geneIQError13 { get; set; }

        [XmlElement("geneIQError14")]
        public string geneIQError14 { get; set; }

        [XmlElement("geneIQError15")]
        public string geneIQError15 { get; set; }

        [XmlElement("geneIQError16")]
        public string geneIQError16 { get; set; }

        /// <summary>
        /// Inside the first geneIQError block, numbering runs from 1 to 28 with no gaps. Each key
        /// still stands alone: no property is computed from another, and each receives only the
        /// text of its own element.
        /// </summary>
        [XmlElement("geneIQError17")]
        public string geneIQError17 { get; set; }

        [XmlElement("geneIQError18")]
        public string geneIQError18 { get; set; }

        [XmlElement("geneIQError19")]
        public string geneIQError19 { get; set; }

        [XmlElement("geneIQError20")]
        public string geneIQError20 { get; set; }

        [XmlElement("geneIQError21")]
        public string geneIQError21 { get; set; }

        [XmlElement("geneIQError22")]
        public string geneIQError22 { get; set; }

        [XmlElement("geneIQError23")]
        public string geneIQError23 { get; set; }

        [XmlElement("geneIQError24")]
        public string geneIQError24 { get; set; }

        [XmlElement("geneIQError25")]
        public string geneIQError25 { get; set; }

        [XmlElement("geneIQError26")]
        public string geneIQError26 { get; set; }

        [XmlElement("geneIQError27")]
        public string geneIQError27 { get; set; }

        [XmlElement("geneIQError28")]
        public string geneIQError28 { get; set; }

        /// <summary>
        /// A second geneIQError block starts at 101 and runs to 122. Keys in different hundreds are
        /// unrelated names to the serializer, even where the last two digits match.
        /// </summary>
        [XmlElement("geneIQError101")]
        public string geneIQError101 { get; set; }

        [XmlElement("geneIQError102")]
        public string geneIQError102 { get; set; }

        [XmlElement("geneIQError103")]
        public string geneIQError103 { get; set; }

        [XmlElement("geneIQError104")]
        public string geneIQError104 { get; set; }

        [XmlElement("geneIQError105")]
        public string geneIQError105 { get; set; }

        [XmlElement("geneIQError106")]
        public string geneIQError106 { get; set; }

        [XmlElement("geneIQError107")]
        public string geneIQError107 { get; set; }

        [XmlElement("geneIQError108")]
        public string geneIQError108 { get; set; }

        [XmlElement("geneIQError109")]
        public string geneIQError109 { get; set; }

        [XmlElement("geneIQError110")]
        public string geneIQError110 { get; set; }

        [XmlElement("geneIQError111")]
        public string geneIQError111 { get; set; }

        [XmlElement("geneIQError112")]
        public string geneIQError112 { get; set; }

        [XmlElement("geneIQError113")]
        public string geneIQError113 { get; set; }

        [XmlElement("geneIQError114")]
        public string geneIQError114 { get; set; }

        [XmlElement("geneIQError115")]
        public string geneIQError115 { get; set; }

        [XmlElement("geneIQError116")]
        public string geneIQError116 { get; set; }

        [XmlElement("geneIQError117")]
        public string geneIQError117 { get; set; }

        [XmlElement("geneIQError118")]
        public string geneIQError118 { get; set; }

        [XmlElement("geneIQError119")]
        public string geneIQError119 { get; set; }

        [XmlElement("geneIQError120")]
        public string geneIQError120 { get; set; }

        [XmlElement("geneIQError121")]
        public string geneIQError121 { get; set; }

        [XmlElement("geneIQError122")]
        public string geneIQError122 { get; set; }

        /// <summary>
        /// In this block, 207, 209, 211 and 219 have no property: 206 is followed by 208, then 210,
        /// then 212, and 218 by 220. Elements with those missing numbers would be ignored on load,
        /// so text for them cannot reach this class without a new property.
        /// </summary>
        [XmlElement("geneIQError201")]
        public string geneIQError201 { get; set; }

        [XmlElement("geneIQError202")]
        public string geneIQError202 { get; set; }

        [XmlElement("geneIQError203")]
        public string geneIQError203 { get; set; }

        [XmlElement("geneIQError204")]
        public string geneIQError204 { get; set; }

        [XmlElement("geneIQError205")]
        public string geneIQError205 { get; set; }

        [XmlElement("geneIQError206")]
        public string geneIQError206 { get; set; }

        [XmlElement("geneIQError208")]
        public string geneIQError208 { get; set; }

        [XmlElement("geneIQError210")]
        public string geneIQError210 { get; set; }

        [XmlElement("geneIQError212")]
        public string geneIQError212 { get; set; }

        [XmlElement("geneIQError213")]
        public string geneIQError213 { get; set; }

        [XmlElement("geneIQError214")]
        public string geneIQError214 { get; set; }

        [XmlElement("geneIQError215")]
        public string geneIQError215 { get; set; }

        [XmlElement("geneIQError216")]
        public string geneIQError216 { get; set; }

        [XmlElement("geneIQError217")]
        public string geneIQError217 { get; set; }

        [XmlElement("geneIQError218")]
        public string geneIQError218 { get; set; }

        [XmlElement("geneIQError220")]
        public string geneIQError220 { get; set; }

        [XmlElement("geneIQError221")]
        public string geneIQError221 { get; set; }

        [XmlElement("geneIQError222")]
        public string geneIQError222 { get; set; }

        [XmlElement("geneIQError223")]
        public string geneIQError223 { get; set; }

        [XmlElement("geneIQError224")]
        public string geneIQError224 { get; set; }

        [XmlElement("geneIQError225")]
        public string geneIQError225 { get; set; }

        [XmlElement("geneIQError226")]
        public string geneIQError226 { get; set; }

        [XmlElement("geneIQError227")]
        public string geneIQError227 { get; set; }

        /// <summary>
        /// The 300 block of geneIQError keys, running from 301 to 320 without gaps.
        /// </summary>
        [XmlElement("geneIQError301")]
        public string geneIQError301 { get; set; }

        [XmlElement("geneIQError302")]
        public string geneIQError302 { get; set; }

        [XmlElement("geneIQError303")]
        public string geneIQError303 { get; set; }

        [XmlElement("geneIQError304")]
        public string geneIQError304 { get; set; }

        [XmlElement("geneIQError305")]
        public string geneIQError305 { get; set; }

        [XmlElement("geneIQError306")]
        public string geneIQError306 { get; set; }

        [XmlElement("geneIQError307")]
        public string geneIQError307 { get; set; }

        [XmlElement("geneIQError308")]
        public string geneIQError308 { get; set; }

        [XmlElement("geneIQError309")]
        public string geneIQError309 { get; set; }

        [XmlElement("geneIQError310")]
        public string geneIQError310 { get; set; }

        [XmlElement("geneIQError311")]
        public string geneIQError311 { get; set; }

        [XmlElement("geneIQError312")]
        public string geneIQError312 { get; set; }

        [XmlElement("geneIQError313")]
        public string geneIQError313 { get; set; }

        [XmlElement("geneIQError314")]
        public string geneIQError314 { get; set; }

        [XmlElement("geneIQError315")]
        public string geneIQError315 { get; set; }

        [XmlElement("geneIQError316")]
        public string geneIQError316 { get; set; }

        [XmlElement("geneIQError317")]
        public string geneIQError317 { get; set; }

        [XmlElement("geneIQError318")]
        public string geneIQError318 { get; set; }

        [XmlElement("geneIQError319")]
        public string geneIQError319 { get; set; }

        [XmlElement("geneIQError320")]
        public string geneIQError320 { get; set; }

        /// <summary>
        /// The 400 block has 401, 403, 404 and 405, but no 402.
        /// </summary>
        [XmlElement("geneIQError401")]
        public string geneIQError401 { get; set; }

        [XmlElement("geneIQError403")]
        public string geneIQError403 { get; set; }

        [XmlElement("geneIQError404")]
        public string geneIQError404 { get; set; }

        [XmlElement("geneIQError405")]
        public string geneIQError405 { get; set; }

        /// <summary>
        /// The 500 block runs from 501 to 506, skips 507, continues from 508 to 512, then jumps to
        /// 525 and 526. Only these exact names are read.
        /// </summary>
        [XmlElement("geneIQError501")]
        public string geneIQError501 { get; set; }

        [XmlElement("geneIQError502")]
        public string geneIQError502 { get; set; }

        [XmlElement("geneIQError503")]
        public string geneIQError503 { get; set; }

        [XmlElement("geneIQError504")]
        public string geneIQError504 { get; set; }

        [XmlElement("geneIQError505")]
        public string geneIQError505 { get; set; }

        [XmlElement("geneIQError506")]
        public string geneIQError506 { get; set; }

        [XmlElement("geneIQError508")]
        public string geneIQError508 { get; set; }

        [XmlElement("geneIQError509")]
        public string geneIQError509 { get; set; }

        [XmlElement("geneIQError510")]
        public string geneIQError510 { get; set; }

        [XmlElement("geneIQError511")]
        public string geneIQError511 { get; set; }

        [XmlElement("geneIQError512")]
        public string geneIQError512 { get; set; }

        [XmlElement("geneIQError525")]
        public string geneIQError525 { get; set; }

        [XmlElement("geneIQError526")]
        public string geneIQError526 { get; set; }

        /// <summary>
        /// The 600 block, from 601 to 609 without gaps.
        /// </summary>
        [XmlElement("geneIQError601")]
        public string geneIQError601 { get; set; }

        [XmlElement("geneIQError602")]
        public string geneIQError602 { get; set; }

        [XmlElement("geneIQError603")]
        public string geneIQError603 { get; set; }

        [XmlElement("geneIQError604")]
        public string geneIQError604 { get; set; }

        [XmlElement("geneIQError605")]
        public string geneIQError605 { get; set; }

        [XmlElement("geneIQError606")]
        public string geneIQError606 { get; set; }

        [XmlElement("geneIQError607")]
        public string geneIQError607 { get; set; }

        [XmlElement("geneIQError608")]
        public string geneIQError608 { get; set; }

        [XmlElement("geneIQError609")]
        public string geneIQError609 { get; set; }

        /// <summary>
        /// The 900 block skips 907, 919, 953 and 954 and otherwise runs from 901 to 963. Each entry
        /// holds only the text found for its own element and is null when the file has none.
        /// </summary>
        [XmlElement("geneIQError901")]
        public string geneIQError901 { get; set; }

        [XmlElement("geneIQError902")]
        public string geneIQError902 { get; set; }

        [XmlElement("geneIQError903")]
        public string geneIQError903 { get; set; }

        [XmlElement("geneIQError904")]
        public string geneIQError904 { get; set; }

        [XmlElement("geneIQError905")]
        public string geneIQError905 { get; set; }

        [XmlElement("geneIQError906")]
        public string geneIQError906 { get; set; }

        [XmlElement("geneIQError908")]
        public string geneIQError908 { get; set; }

        [XmlElement("geneIQError909")]
        public string geneIQError909 { get; set; }

        [XmlElement("geneIQError910")]
        public string geneIQError910 { get; set; }

        [XmlElement("geneIQError911")]
        public string geneIQError911 { get; set; }

        [XmlElement("geneIQError912")]
        public string geneIQError912 { get; set; }

        [XmlElement("geneIQError913")]
        public string geneIQError913 { get; set; }

        [XmlElement("geneIQError914")]
        public string geneIQError914 { get; set; }

        [XmlElement("geneIQError915")]
        public string geneIQError915 { get; set; }

        [XmlElement("geneIQError916")]
        public string geneIQError916 { get; set; }

        [XmlElement("geneIQError917")]
        public string geneIQError917 { get; set; }

        /// <summary>
        /// geneIQError918 is followed directly by geneIQError920; geneIQError919 has no property.
        /// </summary>
        [XmlElement("geneIQError918")]
        public string geneIQError918 { get; set; }

        [XmlElement("geneIQError920")]
        public string geneIQError920 { get; set; }

        [XmlElement("geneIQError921")]
        public string geneIQError921 { get; set; }

        [XmlElement("geneIQError922")]
        public string geneIQError922 { get; set; }

        [XmlElement("geneIQError923")]
        public string geneIQError923 { get; set; }

        [XmlElement("geneIQError924")]
        public string geneIQError924 { get; set; }

        [XmlElement("geneIQError925")]
        public string geneIQError925 { get; set; }

        [XmlElement("geneIQError926")]
        public string geneIQError926 { get; set; }

        [XmlElement("geneIQError927")]
        public string geneIQError927 { get; set; }

        [XmlElement("geneIQError928")]
        public string geneIQError928 { get; set; }

        [XmlElement("geneIQError929")]
        public string geneIQError929 { get; set; }

        [XmlElement("geneIQError930")]
        public string geneIQError930 { get; set; }

        [XmlElement("geneIQError931")]
        public string geneIQError931 { get; set; }

        [XmlElement("geneIQError932")]
        public string geneIQError932 { get; set; }

        [XmlElement("geneIQError933")]
        public string geneIQError933 { get; set; }

        [XmlElement("geneIQError934")]
        public string geneIQError934 { get; set; }

        [XmlElement("geneIQError935")]
        public string geneIQError935 { get; set; }

        [XmlElement("geneIQError936")]
        public string geneIQError936 { get; set; }

        [XmlElement("geneIQError937")]
        public string geneIQError937 { get; set; }

        [XmlElement("geneIQError938")]
        public string geneIQError938 { get; set; }

        [XmlElement("geneIQError939")]
        public string geneIQError939 { get; set; }

        [XmlElement("geneIQError940")]
        public string geneIQError940 { get; set; }

        [XmlElement("geneIQError941")]
        public string geneIQError941 { get; set; }

        [XmlElement("geneIQError942")]
        public string geneIQError942 { get; set; }

        [XmlElement("geneIQError943")]
        public string geneIQError943 { get; set; }

        [XmlElement("geneIQError944")]
        public string geneIQError944 { get; set; }

        [XmlElement("geneIQError945")]
        public string geneIQError945 { get; set; }

        [XmlElement("geneIQError946")]
        public string geneIQError946 { get; set; }

        [XmlElement("geneIQError947")]
        public string geneIQError947 { get; set; }

        [XmlElement("geneIQError948")]
        public string geneIQError948 { get; set; }

        [XmlElement("geneIQError949")]
        public string geneIQError949 { get; set; }

        [XmlElement("geneIQError950")]
        public string geneIQError950 { get; set; }

        [XmlElement("geneIQError951")]
        public string geneIQError951 { get; set; }

        /// <summary>
        /// geneIQError952 is followed directly by geneIQError955.
        /// </summary>
        [XmlElement("geneIQError952")]
        public string geneIQError952 { get; set; }

        [XmlElement("geneIQError955")]
        public string geneIQError955 { get; set; }

        [XmlElement("geneIQError956")]
        public string geneIQError956 { get; set; }

        [XmlElement("geneIQError957")]
        public string geneIQError957 { get; set; }

        [XmlElement("geneIQError958")]
        public string geneIQError958 { get; set; }

        [XmlElement("geneIQError959")]
        public string geneIQError959 { get; set; }

        [XmlElement("geneIQError960")]
        public string geneIQError960 { get; set; }

        [XmlElement("geneIQError961")]
        public string geneIQError961 { get; set; }

        [XmlElement("geneIQError962")]
        public string geneIQError962 { get; set; }

        [XmlElement("geneIQError963")]
        public string geneIQError963 { get; set; }

        /// <summary>
        /// The last numbered geneIQError keys, 990 to 992, stand apart from the 900 block only by
        /// name. The serializer treats them the same as every other key.
        /// </summary>
        [XmlElement("geneIQError990")]
        public string geneIQError990 { get; set; }

        [XmlElement("geneIQError991")]
        public string geneIQError991 { get; set; }

        [XmlElement("geneIQError992")]
        public string geneIQError992 { get; set; }

        /// <summary>
        /// An error text that is not part of any numbered series. Like the numbered keys, it is a
        /// plain element under the language root and is null when the file omits it.
        /// </summary>
        [XmlElement("unknownGeneratorError")]
        public string unknownGeneratorError { get; set; }

        /// <summary>
        /// These two keys, in the same region, sit outside the numbered series. Their element names
        /// are longer descriptive words, matched exactly as written in the attributes.
        /// </summary>
        [XmlElement("prepForbiddenStitchTomo")]
        public string prepForbiddenStitchTomo { get; set; }

        [XmlElement("prepForbiddenContextNotLoaded")]
        public string prepForbiddenContextNotLoaded { get; set; }
        #endregion

        #region GroupBox header
        /// <summary>
        /// Start of the group box header texts. The region markers only group declarations inside
        /// this source file. In the XML, every key in every region is a direct child of the
        /// language element, with no wrapping element per region.
        /// </summary>
        [XmlElement("patientSelector")]
        public string patientSelector { get; set; }

        [XmlElement("radioGroupBox")]
        public string radioGroupBox { get; set; }

        [XmlElement("APRGroupBox")]
        public string APRGroupBox { get; set; }

        [XmlElement("fluoroGroupBox")]
        public string fluoroGroupBox { get; set; }

        [XmlElement("adminGroupBox")]
        public string adminGroupBox { get; set; }

        [XmlElement("SIGroupBox")]
        public string SIGroupBox { get; set; }

        [XmlElement("StitchingGroupBox")]
        public string StitchingGroupBox { get; set; }

        /// <summary>
        /// anode and housing sit inside the group box region but read ordinary top-level elements
        /// like every other key. Moving a declaration between regions changes nothing in the XML
        /// format.
        /// </summary>
        [XmlElement("anode")]
        public string anode { get; set; }

        [XmlElement("housing")]
        public string housing { get; set; }

        [XmlElement("magnificationSelector")]
        public string magnificationSelector { get; set; }

        [XmlElement("pulseSelector")]
        public string pulseSelector { get; set; }

        [XmlElement("absSelector")]
        public string absSelector { get; set; }

        [XmlElement("focusSelector")]
        public string focusSelector { get; set; }

        [XmlElement("absCurveSelector")]
        public string absCurveSelector { get; set; }

        [XmlElement("transferCurveSelector")]
        public string transferCurveSelector { get; set; }

        [XmlElement("doseLevelSelector")]
        public string doseLevelSelector { get; set; }

        /// <summary>
        /// This key begins with a capital letter, unlike its neighbours. A language file must write
        /// the element as Density for it to match, because XML names are case-sensitive.
        /// </summary>
        [XmlElement("Density")]
        public string Density { get; set; }

        [XmlElement("filmsSelector")]
        public string filmsSelector { get; set; }

        [XmlElement("audioVideoGroupBox")]
        public string audioVideoGroupBox { get; set; }

        [XmlElement("exposureSelector")]
        public string exposureSelector { get; set; }

        [XmlElement("lockSelector")]
        public string lockSelector { get; set; }

        [XmlElement("DAPSpotGroupBox")]
        public string DAPSpotGroupBox { get; set; }

        /// <summary>
        /// Group box header keys are single strings. A caption that should span lines has to carry
        /// the break inside the element text itself, since there is only one value per key.
        /// </summary>
        [XmlElement("selectorGroupBox")]
        public string selectorGroupBox { get; set; }

        [XmlElement("positionsGroupBox")]
        public string positionsGroupBox { get; set; }

        [XmlElement("workstationsGroupBox")]
        public string workstationsGroupBox { get; set; }

        [XmlElement("detectorsGroupBox")]
        public string detectorsGroupBox { get; set; }

        [XmlElement("TomographyGroupBox")]
        public string TomographyGroupBox { get; set; }

        [XmlElement("TomosynthesisGroupBox")]
        public string TomosynthesisGroupBox { get; set; }

        /// <summary>
        /// Last key of the group box header region. The element name ends in Title, but it is read
        /// the same way as the group box captions above.
        /// </summary>
        [XmlElement("fluoroTimerTitle")]
        public string fluoroTimerTitle { get; set; }
        #endregion

        #region movements
        /// <summary>
        /// Start of the texts for the movement names. Each is one string per language. A file that
        /// omits any of them leaves the corresponding property null rather than empty.
        /// </summary>
        [XmlElement("collimatorCross")]
        public string collimatorCross { get; set; }

        [XmlElement("collimatorLong")]
        public string collimatorLong { get; set; }

        [XmlElement("column")]
        public string column { get; set; }

        [XmlElement("compression")]
        public string compression { get; set; }

        [XmlElement("tilting")]
        public string tilting { get; set; }

        [XmlElement("lifter")]
        public string lifter { get; set; }

        [XmlElement("focal")]
        public string focal { get; set; }

        [XmlElement("tube")]
        public string tube { get; set; }

        [XmlElement("transPanel")]
        public string transPanel { get; set; }

        [XmlElement("longPanel")]
        public string longPanel { get; set; }

        /// <summary>
        /// The ejection and rotation keys are independent elements. A file may translate some and
        /// omit others, and each omitted one stays null on its own.
        /// </summary>
        [XmlElement("detectorEjection")]
        public string detectorEjection { get; set; }

        [XmlElement("detectorRotation")]
        public string detectorRotation { get; set; }

        [XmlElement("gridEjection")]
        public string gridEjection { get; set; }

        [XmlElement("iris")]
        public string iris { get; set; }

        [XmlElement("cassetteEjection")]
        public string cassetteEjection { get; set; }
        #endregion

        /// <summary>
        /// Keys from here on sit outside any region. They follow the same rule: one element under
        /// the language root per property.
        /// </summary>
        [XmlElement("forbiddenMovementsExplanation")]
        public string forbiddenMovementsExplanation { get; set; }

        [XmlElement("geneErrorMessageTitle")]
        public string geneErrorMessageTitle { get; set; }

        /// <summary>
        /// Instruction texts and their titles are separate keys. A file can supply a title without
        /// its body or the reverse, and the serializer fills whichever elements are present.
        /// </summary>
        [XmlElement("tableAlignmentsInstructionsTitle")]
        public string tableAlignmentsInstructionsTitle { get; set; }

        [XmlElement("tableAlignmentsInstructions")]
        public string tableAlignmentsInstructions { get; set; }

        /// <summary>
        /// Another title and body pair, read as two independent elements with no check that both
        /// exist.
        /// </summary>
        [XmlElement("tableAPRInstructionsTitle")]
        public string tableAPRInstructionsTitle { get; set; }

        [XmlElement("tableAPRInstructions")]
        public string tableAPRInstructions { get; set; }

        [XmlElement("tableAlignmentsWarning")]
        public string tableAlignmentsWarning { get; set; }

        [XmlElement("tableErrorMessageTitle")]
        public string tableErrorMessageTitle { get; set; }

        /// <summary>
        /// A confirmation text and its title, again as two separate keys.
        /// </summary>
        [XmlElement("stitchingCancelValidationTitle")]
        public string stitchingCancelValidationTitle { get; set; }

        [XmlElement("stitchingCancelValidation")]
        public string stitchingCancelValidation { get; set; }

        [XmlElement("processRunning")]
        public string processRunning { get; set; }

        [XmlElement("processInterruptionConfirmation")]
        public string processInterruptionConfirmation { get; set; }

        /// <summary>
        /// Completion and cancellation messages are separate keys, so each language file must
        /// provide both to cover both outcomes.
        /// </summary>
        [XmlElement("tomographyCancelled")]
        public string tomographyCancelled { get; set; }

        [XmlElement("tomographySuccessfullyEnded")]
        public string tomographySuccessfullyEnded { get; set; }

        #region tomography settings label
        /// <summary>
        /// Start of the tomography settings labels. Like the other regions, this one exists only in
        /// the source; the XML keys are flat.
        /// </summary>
        [XmlElement("tomoScanAngle")]
        public string tomoScanAngle { get; set; }

        [XmlElement("tomoStepInterval")]
        public string tomoStepInterval { get; set; }

        [XmlElement("tomoScanDuration")]
        public string tomoScanDuration { get; set; }

        /// <summary>
        /// slicesUnit is a short unit label, but the serializer treats it like any longer message:
        /// one element, one string.
        /// </summary>
        [XmlElement("slicesUnit")]
        public string slicesUnit { get; set; }

        [XmlElement("tomoFocalButton")]
        public string tomoFocalButton { get; set; }
        #endregion

        /// <summary>
        /// Start of the generic button captions. Each caption is a separate key even where two
        /// buttons could share wording, so every language file must list each one.
        /// </summary>
        [XmlElement("backButton")]
        public string backButton { get; set; }

        [XmlElement("cancelButton")]
        public string cancelButton { get; set; }

        [XmlElement("okButton")]
        public string okButton { get; set; }

        [XmlElement("yesButton")]
        public string yesButton { get; set; }

        [XmlElement("noButton")]
        public string noButton { get; set; }

        [XmlElement("restartAllButton")]
        public string restartAllButton { get; set; }

        [XmlElement("closeAllButton")]
        public string closeAllButton { get; set; }

        /// <summary>
        /// Restart confirmation texts. Each restart target has its own key, and
        /// restartValidationTitle below is a separate element read the same way.
        /// </summary>
        [XmlElement("restartAllValidation")]
        public string restartAllValidation { get; set; }

        [XmlElement("restartTableValidation")]
        public string restartTableValidation { get; set; }

        [XmlElement("restartBELVEVEXValidation")]
        public string restartBELVEVEXValidation { get; set; }

        [XmlElement("restartGeneValidation")]
        public string restartGeneValidation { get; set; }

        [XmlElement("restartJoysticksValidation")]
        public string restartJoysticksValidation { get; set; }

        [XmlElement("restartValidationTitle")]
        public string restartValidationTitle { get; set; }

        /// <summary>
        /// Progress texts for restarts and shutdown, one key per action.
        /// </summary>
        [XmlElement("restartingJoysticks")]
        public string restartingJoysticks { get; set; }

        [XmlElement("restartingTable")]
        public string restartingTable { get; set; }

        [XmlElement("restartingAll")]
        public string restartingAll { get; set; }

        [XmlElement("closingAll")]
        public string closingAll { get; set; }

        [XmlElement("restartingGenerator")]
        public string restartingGenerator { get; set; }

        /// <summary>
        /// Failure and success texts come in pairs of separate keys. A file that supplies only one
        /// of a pair leaves the other null.
        /// </summary>
        [XmlElement("joysticksRestartFailed")]
        public string joysticksRestartFailed { get; set; }

        [XmlElement("joysticksRestartSucceeded")]
        public string joysticksRestartSucceeded { get; set; }

        [XmlElement("geneRestartFailed")]
        public string geneRestartFailed { get; set; }

        [XmlElement("geneRestartSucceeded")]
        public string geneRestartSucceeded { get; set; }

        [XmlElement("tableRestartFailed")]
        public string tableRestartFailed { get; set; }

        [XmlElement("tableRestartSucceeded")]
        public string tableRestartSucceeded { get; set; }

        [XmlElement("restartAllFailed")]
        public string restartAllFailed { get; set; }

        [XmlElement("restartAllSucceeded")]
        public string restartAllSucceeded { get; set; }

        [XmlElement("closingAllSucceeded")]
        public string closingAllSucceeded { get; set; }

        [XmlElement("closingAllFailed")]
        public string closingAllFailed { get; set; }

        /// <summary>
        /// A group box caption declared outside the group box region. Region placement is
        /// irrelevant to loading, so this key is read like any caption above.
        /// </summary>
        [XmlElement("stateGroupBox")]
        public string stateGroupBox { get; set; }

        [XmlElement("savingSettings")]
        public string savingSettings { get; set; }

        /// <summary>
        /// A single generic prompt. The same string serves wherever the property is read, so it
        /// cannot vary per field through this class.
        /// </summary>
        [XmlElement("fillTheField")]
        public string fillTheField { get; set; }

        /// <summary>
        /// Titles for communication loss; the matching message bodies are declared further down as
        /// separate keys.
        /// </summary>
        [XmlElement("generatorCommunicationLostTitle")]
        public string generatorCommunicationLostTitle { get; set; }

        [XmlElement("joysticksCommunicationLostTitle")]
        public string joysticksCommunicationLostTitle { get; set; }

        [XmlElement("stitchingSuccessfullyEnded")]
        public string stitchingSuccessfullyEnded { get; set; }

        [XmlElement("stitchingProcedureTitle")]
        public string stitchingProcedureTitle { get; set; }

        [XmlElement("stitchingRestartValidation")]
        public string stitchingRestartValidation { get; set; }

        /// <summary>
        /// This key starts with a capital letter, so the language file must write the element name
        /// as Information exactly.
        /// </summary>
        [XmlElement("Information")]
        public string Information { get; set; }

        /// <summary>
        /// Start of the stitching button captions. Start, end, restart and new each have their own
        /// element.
        /// </summary>
        [XmlElement("stitchingStartPositionButton")]
        public string stitchingStartPositionButton { get; set; }

        [XmlElement("stitchingEndPositionButton")]
        public string stitchingEndPositionButton { get; set; }

        [XmlElement("stitchingStartProcedureButton")]
        public string stitchingStartProcedureButton { get; set; }

        [XmlElement("stitchingRestartProcedureButton")]
        public string stitchingRestartProcedureButton { get; set; }

        [XmlElement("stitchingStartNewButton")]
        public string stitchingStartNewButton { get; set; }

        [XmlElement("stitchingNumberSteps")]
        public string stitchingNumberSteps { get; set; }

        /// <summary>
        /// The flow direction label and the two direction texts are three separate keys, each
        /// filled independently.
        /// </summary>
        [XmlElement("stitchingFlowDirection")]
        public string stitchingFlowDirection { get; set; }

        [XmlElement("stitchingFlowToTheRight")]
        public string stitchingFlowToTheRight { get; set; }

        [XmlElement("stitchingFlowToTheLeft")]
        public string stitchingFlowToTheLeft { get; set; }

        [XmlElement("stitchingRunning")]
        public string stitchingRunning { get; set; }

        /// <summary>
        /// Stitching error and validation messages. Each is keyed by its full descriptive name, not
        /// by a number.
        /// </summary>
        [XmlElement("stitchingFlowError")]
        public string stitchingFlowError { get; set; }

        [XmlElement("stitchingStepsMissingError")]
        public string stitchingStepsMissingError { get; set; }

        [XmlElement("missingStartingPosition")]
        public string missingStartingPosition { get; set; }

        [XmlElement("stitchingDifferentStartEndPositions")]
        public string stitchingDifferentStartEndPositions { get; set; }

        /// <summary>
        /// Separate texts exist for stitching and for tomography, so a language file needs both
        /// elements.
        /// </summary>
        [XmlElement("stitchingWorkstationChange")]
        public string stitchingWorkstationChange { get; set; }

        [XmlElement("tomographyWorkstationChange")]
        public string tomographyWorkstationChange { get; set; }

        [XmlElement("confirmSpecialExamCancellation")]
        public string confirmSpecialExamCancellation { get; set; }

        [XmlElement("compressionVerifications")]
        public string compressionVerifications { get; set; }

        [XmlElement("stitchingGenericException")]
        public string stitchingGenericException { get; set; }

        /// <summary>
        /// These stitching, TOD and APR keys mix numbered and named forms. Each name is matched
        /// exactly, capitals included: stitchingAPRerror1 has a lower-case e and TODError1 an
        /// upper-case E.
        /// </summary>
        [XmlElement("stitchingColumnError1")]
        public string stitchingColumnError1 { get; set; }

        [XmlElement("TODError1")]
        public string TODError1 { get; set; }

        [XmlElement("TODError2")]
        public string TODError2 { get; set; }

        [XmlElement("stitchingOneStepException")]
        public string stitchingOneStepException { get; set; }

        [XmlElement("stitchingAPRerror1")]
        public string stitchingAPRerror1 { get; set; }

        [XmlElement("stitchingIncorrectTubePosition")]
        public string stitchingIncorrectTubePosition { get; set; }

        [XmlElement("distanceSTLabel")]
        public string distanceSTLabel { get; set; }

        /// <summary>
        /// The element name is matched letter for letter as written in the attribute. A language
        /// file must use this exact spelling for the text to load.
        /// </summary>
        [XmlElement("stitchingFocalRecommandations")]
        public string stitchingFocalRecommandations { get; set; }

        [XmlElement("offsetLabel")]
        public string offsetLabel { get; set; }

        [XmlElement("stitchingIncorrectCollimatorPosition")]
        public string stitchingIncorrectCollimatorPosition { get; set; }

        [XmlElement("tomographyRunning")]
        public string tomographyRunning { get; set; }

        /// <summary>
        /// Sleep mode texts: two explanation keys, a group box caption and an activation title, all
        /// read independently.
        /// </summary>
        [XmlElement("sleepingConsoleExplanations")]
        public string sleepingConsoleExplanations { get; set; }

        [XmlElement("sleepingConsoleJoysticks")]
        public string sleepingConsoleJoysticks { get; set; }

        [XmlElement("sleepModeGroupBox")]
        public string sleepModeGroupBox { get; set; }

        [XmlElement("consoleActivationTitle")]
        public string consoleActivationTitle { get; set; }

        [XmlElement("gridTitle")]
        public string gridTitle { get; set; }

        /// <summary>
        /// Labels for body part and procedure display options, each a single string.
        /// </summary>
        [XmlElement("bodyPartSelection")]
        public string bodyPartSelection { get; set; }

        [XmlElement("displayProcedures")]
        public string displayProcedures { get; set; }

        [XmlElement("tomoRADNeeded")]
        public string tomoRADNeeded { get; set; }

        [XmlElement("orphanProcedure")]
        public string orphanProcedure { get; set; }

        [XmlElement("allProcedure")]
        public string allProcedure { get; set; }

        [XmlElement("magnificationGroupBox")]
        public string magnificationGroupBox { get; set; }

        [XmlElement("stitchingIncorrectCassettePosition")]
        public string stitchingIncorrectCassettePosition { get; set; }

        [XmlElement("stitchingIncorrectDetectorPosition")]
        public string stitchingIncorrectDetectorPosition { get; set; }

        [XmlElement("stitchingManualSelection")]
        public string stitchingManualSelection { get; set; }

        /// <summary>
        /// Grid detection messages. Each mismatch case has its own key, so a language file must
        /// provide every one for all cases to have text.
        /// </summary>
        [XmlElement("gridEjectedExplanation")]
        public string gridEjectedExplanation { get; set; }

        [XmlElement("gridDetectedBELVEVEXDisagrees")]
        public string gridDetectedBELVEVEXDisagrees { get; set; }

        [XmlElement("noGridDetectedButRequiredByBELVEVEX")]
        public string noGridDetectedButRequiredByBELVEVEX { get; set; }

        [XmlElement("noGridDetectedButRequiredByInternalAPR")]
        public string noGridDetectedButRequiredByInternalAPR { get; set; }

        [XmlElement("gridDetectedInternalAPRDisagrees")]
        public string gridDetectedInternalAPRDisagrees { get; set; }

        [XmlElement("noGridDetected")]
        public string noGridDetected { get; set; }

        /// <summary>
        /// Labels for protocol, procedure, collimator and cassette items. Each is one element under
        /// the language root.
        /// </summary>
        [XmlElement("tomoProtocols")]
        public string tomoProtocols { get; set; }

        [XmlElement("stitchingProcedures")]
        public string stitchingProcedures { get; set; }

        [XmlElement("collimatorFilters")]
        public string collimatorFilters { get; set; }

        [XmlElement("irisAperture")]
        public string irisAperture { get; set; }

        [XmlElement("cassette")]
        public string cassette { get; set; }

        [XmlElement("grid")]
        public string grid { get; set; }

        [XmlElement("sid")]
        public string sid { get; set; }

        [XmlElement("compressionMovements")]
        public string compressionMovements { get; set; }

        /// <summary>
        /// A single label whose element name contains a word for a number. It is still just a key,
        /// read like any other.
        /// </summary>
        [XmlElement("tubeZeroDegrees")]
        public string tubeZeroDegrees { get; set; }

        [XmlElement("dapWarmup")]
        public string dapWarmup { get; set; }

        /// <summary>
        /// The DAP warm-up message and its title are a separate pair of keys.
        /// </summary>
        [XmlElement("dapWarmupTitle")]
        public string dapWarmupTitle { get; set; }

        /// <summary>
        /// Start of the numbered table warning keys. tableWarning6 does not appear here but much
        /// further down. Where a property is declared has no effect on reading, because the
        /// serializer finds each element by name.
        /// </summary>
        [XmlElement("tableWarning1")]
        public string tableWarning1 { get; set; }

        [XmlElement("tableWarning2")]
        public string tableWarning2 { get; set; }

        [XmlElement("tableWarning3")]
        public string tableWarning3 { get; set; }

        [XmlElement("tableWarning4")]
        public string tableWarning4 { get; set; }

        /// <summary>
        /// tableWarning5 is followed in this block by tableWarning7. The file still reads a
        /// tableWarning6 element, through the declaration placed later in the class.
        /// </summary>
        [XmlElement("tableWarning5")]
        public string tableWarning5 { get; set; }

        [XmlElement("tableWarning7")]
        public string tableWarning7 { get; set; }

        [XmlElement("tableWarning8")]
        public string tableWarning8 { get; set; }

        [XmlElement("tableWarning9")]
        public string tableWarning9 { get; set; }

        [XmlElement("tableWarning10")]
        public string tableWarning10 { get; set; }

        [XmlElement("tableWarning11")]
        public string tableWarning11 { get; set; }

        [XmlElement("tableWarning12")]
        public string tableWarning12 { get; set; }

        [XmlElement("tableWarning13")]
        public string tableWarning13 { get; set; }

        [XmlElement("tableWarning14")]
        public string tableWarning14 { get; set; }

        [XmlElement("tableWarning15")]
        public string tableWarning15 { get; set; }

        [XmlElement("tableWarning16")]
        public string tableWarning16 { get; set; }

        [XmlElement("tableWarning17")]
        public string tableWarning17 { get; set; }

        [XmlElement("tableWarning18")]
        public string tableWarning18 { get; set; }

        [XmlElement("tableWarning19")]
        public string tableWarning19 { get; set; }

        [XmlElement("tableWarning20")]
        public string tableWarning20 { get; set; }

        [XmlElement("tableWarning21")]
        public string tableWarning21 { get; set; }

        [XmlElement("tableWarning22")]
        public string tableWarning22 { get; set; }

        [XmlElement("tableWarning23")]
        public string tableWarning23 { get; set; }

        [XmlElement("tableWarning24")]
        public string tableWarning24 { get; set; }

        [XmlElement("tableWarning25")]
        public string tableWarning25 { get; set; }

        [XmlElement("tableWarning26")]
        public string tableWarning26 { get; set; }

        [XmlElement("tableWarning27")]
        public string tableWarning27 { get; set; }

        [XmlElement("tableWarning28")]
        public string tableWarning28 { get; set; }

        [XmlElement("tableWarning29")]
        public string tableWarning29 { get; set; }

        [XmlElement("tableWarning30")]
        public string tableWarning30 { get; set; }

        [XmlElement("tableWarning31")]
        public string tableWarning31 { get; set; }

        [XmlElement("tableWarning32")]
        public string tableWarning32 { get; set; }

        [XmlElement("tableWarning33")]
        public string tableWarning33 { get; set; }

        [XmlElement("tableWarning34")]
        public string tableWarning34 { get; set; }

        [XmlElement("tableWarning35")]
        public string tableWarning35 { get; set; }

        [XmlElement("tableWarning36")]
        public string tableWarning36 { get; set; }

        [XmlElement("tableWarning37")]
        public string tableWarning37 { get; set; }

        [XmlElement("tableWarning38")]
        public string tableWarning38 { get; set; }

        [XmlElement("tableWarning39")]
        public string tableWarning39 { get; set; }

        [XmlElement("tableWarning40")]
        public string tableWarning40 { get; set; }

        [XmlElement("tableWarning41")]
        public string tableWarning41 { get; set; }

        [XmlElement("tableWarning42")]
        public string tableWarning42 { get; set; }

        [XmlElement("tableWarning43")]
        public string tableWarning43 { get; set; }

        /// <summary>
        /// Table warning keys continue one per number up to 94. As everywhere in this class, each
        /// missing element leaves only its own property null.
        /// </summary>
        [XmlElement("tableWarning44")]
        public string tableWarning44 { get; set; }

        [XmlElement("tableWarning45")]
        public string tableWarning45 { get; set; }

        [XmlElement("tableWarning46")]
        public string tableWarning46 { get; set; }

        [XmlElement("tableWarning47")]
        public string tableWarning47 { get; set; }

        [XmlElement("tableWarning48")]
        public string tableWarning48 { get; set; }

        [XmlElement("tableWarning49")]
        public string tableWarning49 { get; set; }

        [XmlElement("tableWarning50")]
        public string tableWarning50 { get; set; }

        [XmlElement("tableWarning51")]
        public string tableWarning51 { get; set; }

        [XmlElement("tableWarning52")]
        public string tableWarning52 { get; set; }

        [XmlElement("tableWarning53")]
        public string tableWarning53 { get; set; }

        [XmlElement("tableWarning54")]
        public string tableWarning54 { get; set; }

        [XmlElement("tableWarning55")]
        public string tableWarning55 { get; set; }

        [XmlElement("tableWarning56")]
        public string tableWarning56 { get; set; }

        [XmlElement("tableWarning57")]
        public string tableWarning57 { get; set; }

        [XmlElement("tableWarning58")]
        public string tableWarning58 { get; set; }

        [XmlElement("tableWarning59")]
        public string tableWarning59 { get; set; }

        [XmlElement("tableWarning60")]
        public string tableWarning60 { get; set; }

        [XmlElement("tableWarning61")]
        public string tableWarning61 { get; set; }

        [XmlElement("tableWarning62")]
        public string tableWarning62 { get; set; }

        [XmlElement("tableWarning63")]
        public string tableWarning63 { get; set; }

        [XmlElement("tableWarning64")]
        public string tableWarning64 { get; set; }

        [XmlElement("tableWarning65")]
        public string tableWarning65 { get; set; }

        [XmlElement("tableWarning66")]
        public string tableWarning66 { get; set; }

        [XmlElement("tableWarning67")]
        public string tableWarning67 { get; set; }

        [XmlElement("tableWarning68")]
        public string tableWarning68 { get; set; }

        [XmlElement("tableWarning69")]
        public string tableWarning69 { get; set; }

        [XmlElement("tableWarning70")]
        public string tableWarning70 { get; set; }

        [XmlElement("tableWarning71")]
        public string tableWarning71 { get; set; }

        [XmlElement("tableWarning72")]
        public string tableWarning72 { get; set; }

        [XmlElement("tableWarning73")]
        public string tableWarning73 { get; set; }

        [XmlElement("tableWarning74")]
        public string tableWarning74 { get; set; }

        [XmlElement("tableWarning75")]
        public string tableWarning75 { get; set; }

        [XmlElement("tableWarning76")]
        public string tableWarning76 { get; set; }

        [XmlElement("tableWarning77")]
        public string tableWarning77 { get; set; }

        [XmlElement("tableWarning78")]
        public string tableWarning78 { get; set; }

        [XmlElement("tableWarning79")]
        public string tableWarning79 { get; set; }

        [XmlElement("tableWarning80")]
        public string tableWarning80 { get; set; }

        [XmlElement("tableWarning81")]
        public string tableWarning81 { get; set; }

        [XmlElement("tableWarning82")]
        public string tableWarning82 { get; set; }

        [XmlElement("tableWarning83")]
        public string tableWarning83 { get; set; }

        [XmlElement("tableWarning84")]
        public string tableWarning84 { get; set; }

        [XmlElement("tableWarning85")]
        public string tableWarning85 { get; set; }

        [XmlElement("tableWarning86")]
        public string tableWarning86 { get; set; }

        [XmlElement("tableWarning87")]
        public string tableWarning87 { get; set; }

        [XmlElement("tableWarning88")]
        public string tableWarning88 { get; set; }

        [XmlElement("tableWarning89")]
        public string tableWarning89 { get; set; }

        [XmlElement("tableWarning90")]
        public string tableWarning90 { get; set; }

        [XmlElement("tableWarning91")]
        public string tableWarning91 { get; set; }

        [XmlElement("tableWarning92")]
        public string tableWarning92 { get; set; }

        [XmlElement("tableWarning93")]
        public string tableWarning93 { get; set; }

        [XmlElement("tableWarning94")]
        public string tableWarning94 { get; set; }

        /// <summary>
        /// This block jumps from 94 to 98. Keys 95, 96, 97, 99 and 100 are declared later, near the
        /// communication loss messages. 107 and 108 have no property anywhere in the class.
        /// </summary>
        [XmlElement("tableWarning98")]
        public string tableWarning98 { get; set; }

        /// <summary>
        /// Table warnings 101 to 106, read by exact name like the rest of the series.
        /// </summary>
        [XmlElement("tableWarning101")]
        public string tableWarning101 { get; set; }

        [XmlElement("tableWarning102")]
        public string tableWarning102 { get; set; }

        [XmlElement("tableWarning103")]
        public string tableWarning103 { get; set; }

        [XmlElement("tableWarning104")]
        public string tableWarning104 { get; set; }

        [XmlElement("tableWarning105")]
        public string tableWarning105 { get; set; }

        [XmlElement("tableWarning106")]
        public string tableWarning106 { get; set; }

        /// <summary>
        /// Named warnings placed between numbered blocks. The interleaving only reflects source
        /// order; the serializer does not care about it.
        /// </summary>
        [XmlElement("maxFluoroDurationReached")]
        public string maxFluoroDurationReached { get; set; }

        [XmlElement("forbiddenXRaysDuringAlignment")]
        public string forbiddenXRaysDuringAlignment { get; set; }

        [XmlElement("distantConsoleConfigurationError")]
        public string distantConsoleConfigurationError { get; set; }

        [XmlElement("gridNeeded")]
        public string gridNeeded { get; set; }

        [XmlElement("gridRemoved")]
        public string gridRemoved { get; set; }

        [XmlElement("forbiddenXRays")]
        public string forbiddenXRays { get; set; }

        [XmlElement("stitchingCassetteFormatError")]
        public string stitchingCassetteFormatError { get; set; }

        /// <summary>
        /// Table warnings resume at 109 and run to 117. There is no property for any number from
        /// 118 to 125, so such elements would be skipped on load.
        /// </summary>
        [XmlElement("tableWarning109")]
        public string tableWarning109 { get; set; }

        [XmlElement("tableWarning110")]
        public string tableWarning110 { get; set; }

        [XmlElement("tableWarning111")]
        public string tableWarning111 { get; set; }

        [XmlElement("tableWarning112")]
        public string tableWarning112 { get; set; }

        [XmlElement("tableWarning113")]
        public string tableWarning113 { get; set; }

        [XmlElement("tableWarning114")]
        public string tableWarning114 { get; set; }

        [XmlElement("tableWarning115")]
        public string tableWarning115 { get; set; }

        [XmlElement("tableWarning116")]
        public string tableWarning116 { get; set; }

        [XmlElement("tableWarning117")]
        public string tableWarning117 { get; set; }

        /// <summary>
        /// Start of the numbered table error keys, running from 1 to 91 without gaps. tableError
        /// keys and tableWarning keys with the same number are distinct elements.
        /// </summary>
        [XmlElement("tableError1")]
        public string tableError1 { get; set; }

        [XmlElement("tableError2")]
        public string tableError2 { get; set; }

        [XmlElement("tableError3")]
        public string tableError3 { get; set; }

        [XmlElement("tableError4")]
        public string tableError4 { get; set; }

        [XmlElement("tableError5")]
        public string tableError5 { get; set; }

        [XmlElement("tableError6")]
        public string tableError6 { get; set; }

        [XmlElement("tableError7")]
        public string tableError7 { get; set; }

        [XmlElement("tableError8")]
        public string tableError8 { get; set; }

        [XmlElement("tableError9")]
        public string tableError9 { get; set; }

        [XmlElement("tableError10")]
        public string tableError10 { get; set; }

        [XmlElement("tableError11")]
        public string tableError11 { get; set; }

        [XmlElement("tableError12")]
        public string tableError12 { get; set; }

        [XmlElement("tableError13")]
        public string tableError13 { get; set; }

        [XmlElement("tableError14")]
        public string tableError14 { get; set; }

        [XmlElement("tableError15")]
        public string tableError15 { get; set; }

        [XmlElement("tableError16")]
        public string tableError16 { get; set; }

        [XmlElement("tableError17")]
        public string tableError17 { get; set; }

        [XmlElement("tableError18")]
        public string tableError18 { get; set; }

        [XmlElement("tableError19")]
        public string tableError19 { get; set; }

        [XmlElement("tableError20")]
        public string tableError20 { get; set; }

        [XmlElement("tableError21")]
        public string tableError21 { get; set; }

        [XmlElement("tableError22")]
        public string tableError22 { get; set; }

        [XmlElement("tableError23")]
        public string tableError23 { get; set; }

        [XmlElement("tableError24")]
        public string tableError24 { get; set; }

        [XmlElement("tableError25")]
        public string tableError25 { get; set; }

        [XmlElement("tableError26")]
        public string tableError26 { get; set; }

        [XmlElement("tableError27")]
        public string tableError27 { get; set; }

        [XmlElement("tableError28")]
        public string tableError28 { get; set; }

        [XmlElement("tableError29")]
        public string tableError29 { get; set; }

        [XmlElement("tableError30")]
        public string tableError30 { get; set; }

        [XmlElement("tableError31")]
        public string tableError31 { get; set; }

        [XmlElement("tableError32")]
        public string tableError32 { get; set; }

        [XmlElement("tableError33")]
        public string tableError33 { get; set; }

        [XmlElement("tableError34")]
        public string tableError34 { get; set; }

        [XmlElement("tableError35")]
        public string tableError35 { get; set; }

        [XmlElement("tableError36")]
        public string tableError36 { get; set; }

        [XmlElement("tableError37")]
        public string tableError37 { get; set; }

        [XmlElement("tableError38")]
        public string tableError38 { get; set; }

        [XmlElement("tableError39")]
        public string tableError39 { get; set; }

        [XmlElement("tableError40")]
        public string tableError40 { get; set; }

        [XmlElement("tableError41")]
        public string tableError41 { get; set; }

        [XmlElement("tableError42")]
        public string tableError42 { get; set; }

        [XmlElement("tableError43")]
        public string tableError43 { get; set; }

        [XmlElement("tableError44")]
        public string tableError44 { get; set; }

        [XmlElement("tableError45")]
        public string tableError45 { get; set; }

        [XmlElement("tableError46")]
        public string tableError46 { get; set; }

        /// <summary>
        /// A table error with a given number says nothing about the warning with that number. Each
        /// has its own element and its own text.
        /// </summary>
        [XmlElement("tableError47")]
        public string tableError47 { get; set; }

        [XmlElement("tableError48")]
        public string tableError48 { get; set; }

        [XmlElement("tableError49")]
        public string tableError49 { get; set; }

        [XmlElement("tableError50")]
        public string tableError50 { get; set; }

        [XmlElement("tableError51")]
        public string tableError51 { get; set; }

        [XmlElement("tableError52")]
        public string tableError52 { get; set; }

        [XmlElement("tableError53")]
        public string tableError53 { get; set; }

        [XmlElement("tableError54")]
        public string tableError54 { get; set; }

        [XmlElement("tableError55")]
        public string tableError55 { get; set; }

        [XmlElement("tableError56")]
        public string tableError56 { get; set; }

        [XmlElement("tableError57")]
        public string tableError57 { get; set; }

        [XmlElement("tableError58")]
        public string tableError58 { get; set; }

        [XmlElement("tableError59")]
        public string tableError59 { get; set; }

        [XmlElement("tableError60")]
        public string tableError60 { get; set; }

        [XmlElement("tableError61")]
        public string tableError61 { get; set; }

        [XmlElement("tableError62")]
        public string tableError62 { get; set; }

        [XmlElement("tableError63")]
        public string tableError63 { get; set; }

        [XmlElement("tableError64")]
        public string tableError64 { get; set; }

        [XmlElement("tableError65")]
        public string tableError65 { get; set; }

        [XmlElement("tableError66")]
        public string tableError66 { get; set; }

        [XmlElement("tableError67")]
        public string tableError67 { get; set; }

        [XmlElement("tableError68")]
        public string tableError68 { get; set; }

        [XmlElement("tableError69")]
        public string tableError69 { get; set; }

        [XmlElement("tableError70")]
        public string tableError70 { get; set; }

        [XmlElement("tableError71")]
        public string tableError71 { get; set; }

        [XmlElement("tableError72")]
        public string tableError72 { get; set; }

        [XmlElement("tableError73")]
        public string tableError73 { get; set; }

        [XmlElement("tableError74")]
        public string tableError74 { get; set; }

        [XmlElement("tableError75")]
        public string tableError75 { get; set; }

        [XmlElement("tableError76")]
        public string tableError76 { get; set; }

        [XmlElement("tableError77")]
        public string tableError77 { get; set; }

        [XmlElement("tableError78")]
        public string tableError78 { get; set; }

        [XmlElement("tableError79")]
        public string tableError79 { get; set; }

        [XmlElement("tableError80")]
        public string tableError80 { get; set; }

        [XmlElement("tableError81")]
        public string tableError81 { get; set; }

        [XmlElement("tableError82")]
        public string tableError82 { get; set; }

        [XmlElement("tableError83")]
        public string tableError83 { get; set; }

        [XmlElement("tableError84")]
        public string tableError84 { get; set; }

        [XmlElement("tableError85")]
        public string tableError85 { get; set; }

        [XmlElement("tableError86")]
        public string tableError86 { get; set; }

        [XmlElement("tableError87")]
        public string tableError87 { get; set; }

        [XmlElement("tableError88")]
        public string tableError88 { get; set; }

        [XmlElement("tableError89")]
        public string tableError89 { get; set; }

        [XmlElement("tableError90")]
        public string tableError90 { get; set; }

        [XmlElement("tableError91")]
        public string tableError91 { get; set; }

        /// <summary>
        /// Table errors described by name instead of number. Each is one element under the language
        /// root.
        /// </summary>
        [XmlElement("setPositionImpossible")]
        public string setPositionImpossible { get; set; }

        [XmlElement("unknownTableError")]
        public string unknownTableError { get; set; }

        [XmlElement("outOfRangeTableError")]
        public string outOfRangeTableError { get; set; }

        [XmlElement("positionNotReachedTableError")]
        public string positionNotReachedTableError { get; set; }

        [XmlElement("trackingImpossibleTableError")]
        public string trackingImpossibleTableError { get; set; }

        /// <summary>
        /// Not-responding messages. Each device has its own key.
        /// </summary>
        [XmlElement("tableNotResponding")]
        public string tableNotResponding { get; set; }

        [XmlElement("belvevexNotResponding")]
        public string belvevexNotResponding { get; set; }

        /// <summary>
        /// Message bodies for lost communication. Their titles are separate keys declared earlier;
        /// a file with one but not the other loads with the missing part null.
        /// </summary>
        [XmlElement("generatorCommunicationLost")]
        public string generatorCommunicationLost { get; set; }

        [XmlElement("joysticksCommunicationLost")]
        public string joysticksCommunicationLost { get; set; }

        /// <summary>
        /// Messages for a distant console's communication failure and timeout, one key each.
        /// </summary>
        [XmlElement("distantConsoleCommunicationError")]
        public string distantConsoleCommunicationError { get; set; }

        [XmlElement("distantConsoleTimeoutError")]
        public string distantConsoleTimeoutError { get; set; }

        [XmlElement("tableCommunicationsLost")]
        public string tableCommunicationsLost { get; set; }

        [XmlElement("BELVEVEXCommunicationsLost")]
        public string BELVEVEXCommunicationsLost { get; set; }

        [XmlElement("tableBusy")]
        public string tableBusy { get; set; }

        /// <summary>
        /// tableWarning95 to 100, minus 98, are declared here rather than with the rest of the
        /// warning series. They are still filled from elements with these names wherever those
        /// elements sit inside the language root.
        /// </summary>
        [XmlElement("tableWarning95")]
        public string tableWarning95 { get; set; }

        [XmlElement("tableWarning96")]
        public string tableWarning96 { get; set; }

        [XmlElement("tableWarning97")]
        public string tableWarning97 { get; set; }

        [XmlElement("tableWarning99")]
        public string tableWarning99 { get; set; }

        [XmlElement("tableWarning100")]
        public string tableWarning100 { get; set; }

        /// <summary>
        /// A lone table error declared out of sequence. The numbered table error blocks elsewhere
        /// in the class end at 91 and resume at 115.
        /// </summary>
        [XmlElement("tableError111")]
        public string tableError111 { get; set; }

        /// <summary>
        /// The tableWarning6 key that is absent from the main warning block. It is read from an
        /// element named tableWarning6, whatever its position in the file.
        /// </summary>
        [XmlElement("tableWarning6")]
        public string tableWarning6 { get; set; }

        /// <summary>
        /// Names that begin with capitals, like IOError, DiskFull and UnableToRun, must appear in
        /// the language file with the same capitals.
        /// </summary>
        [XmlElement("IOError")]
        public string IOError { get; set; }

        [XmlElement("DiskFull")]
        public string DiskFull { get; set; }

        [XmlElement("UnableToRun")]
        public string UnableToRun { get; set; }

        /// <summary>
        /// A title text declared among the error keys. Its position here changes nothing about how
        /// it is loaded.
        /// </summary>
        [XmlElement("upgradeDowngradeTitle")]
        public string upgradeDowngradeTitle { get; set; }

        /// <summary>
        /// Table errors 115 to 156 run without gaps and mark the start of the higher-numbered table
        /// error keys.
        /// </summary>
        [XmlElement("tableError115")]
        public string tableError115 { get; set; }

        [XmlElement("tableError116")]
        public string tableError116 { get; set; }

        [XmlElement("tableError117")]
        public string tableError117 { get; set; }

        [XmlElement("tableError118")]
        public string tableError118 { get; set; }

        [XmlElement("tableError119")]
        public string tableError119 { get; set; }

        [XmlElement("tableError120")]
        public string tableError120 { get; set; }

        [XmlElement("tableError121")]
        public string tableError121 { get; set; }

        [XmlElement("tableError122")]
        public string tableError122 { get; set; }

        [XmlElement("tableError123")]
        public string tableError123 { get; set; }

        [XmlElement("tableError124")]
        public string tableError124 { get; set; }

        [XmlElement("tableError125")]
        public string tableError125 { get; set; }

        [XmlElement("tableError126")]
        public string tableError126 { get; set; }

        [XmlElement("tableError127")]
        public string tableError127 { get; set; }

        [XmlElement("tableError128")]
        public string tableError128 { get; set; }

        [XmlElement("tableError129")]
        public string tableError129 { get; set; }

        [XmlElement("tableError130")]
        public string tableError130 { get; set; }

        [XmlElement("tableError131")]
        public string tableError131 { get; set; }

        [XmlElement("tableError132")]
        public string tableError132 { get; set; }

        [XmlElement("tableError133")]
        public string tableError133 { get; set; }

        [XmlElement("tableError134")]
        public string tableError134 { get; set; }

        [XmlElement("tableError135")]
        public string tableError135 { get; set; }

        [XmlElement("tableError136")]
        public string tableError136 { get; set; }

        [XmlElement("tableError137")]
        public string tableError137 { get; set; }

        [XmlElement("tableError138")]
        public string tableError138 { get; set; }

        [XmlElement("tableError139")]
        public string tableError139 { get; set; }

        [XmlElement("tableError140")]
        public string tableError140 { get; set; }

        [XmlElement("tableError141")]
        public string tableError141 { get; set; }

        [XmlElement("tableError142")]
        public string tableError142 { get; set; }

        [XmlElement("tableError143")]
        public string tableError143 { get; set; }

        [XmlElement("tableError144")]
        public string tableError144 { get; set; }

        [XmlElement("tableError145")]
        public string tableError145 { get; set; }

        [XmlElement("tableError146")]
        public string tableError146 { get; set; }

        [XmlElement("tableError147")]
        public string tableError147 { get; set; }

        [XmlElement("tableError148")]
        public string tableError148 { get; set; }

        [XmlElement("tableError149")]
        public string tableError149 { get; set; }

        [XmlElement("tableError150")]
        public string tableError150 { get; set; }

        [XmlElement("tableError151")]
        public string tableError151 { get; set; }

        [XmlElement("tableError152")]
        public string tableError152 { get; set; }

        [XmlElement("tableError153")]
        public string tableError153 { get; set; }

        [XmlElement("tableError154")]
        public string tableError154 { get; set; }

        [XmlElement("tableError155")]
        public string tableError155 { get; set; }

        [XmlElement("tableError156")]
        public string tableError156 { get; set; }

        /// <summary>
        /// This block has no 157 and no 161: 156 is followed by 158, and 160 by 162. Only the
        /// declared numbers are read.
        /// </summary>
        [XmlElement("tableError158")]
        public string tableError158 { get; set; }

        [XmlElement("tableError159")]
        public string tableError159 { get; set; }

        [XmlElement("tableError160")]
        public string tableError160 { get; set; }

        [XmlElement("tableError162")]
        public string tableError162 { get; set; }

        /// <summary>
        /// A single message key between the table errors and the body part labels.
        /// </summary>
        [XmlElement("wrongWSProtocolID")]
        public string wrongWSProtocolID { get; set; }

        /// <summary>
        /// Body part labels. Each is a plain element name, matched exactly.
        /// </summary>
        [XmlElement("abdomen")]
        public string abdomen { get; set; }

        [XmlElement("arms")]
        public string arms { get; set; }

        [XmlElement("crane")]
        public string crane { get; set; }

        [XmlElement("legs")]
        public string legs { get; set; }

        [XmlElement("pelvis")]
        public string pelvis { get; set; }

        [XmlElement("spine")]
        public string spine { get; set; }

        [XmlElement("thorax")]
        public string thorax { get; set; }

        [XmlElement("feetFirstDecubitusLeft")]
        public string feetFirstDecubitusLeft { get; set; }

        /// <summary>
        /// This element name has a lower-case d in decubitus, unlike headFirstDecubitusRight. A
        /// file must follow the spelling of each attribute separately.
        /// </summary>
        [XmlElement("feetFirstdecubitusRight")]
        public string feetFirstdecubitusRight { get; set; }

        [XmlElement("feetFirstProne")]
        public string feetFirstProne { get; set; }

        [XmlElement("feetFirstSupine")]
        public string feetFirstSupine { get; set; }

        [XmlElement("headFirstDecubitusLeft")]
        public string headFirstDecubitusLeft { get; set; }

        [XmlElement("headFirstDecubitusRight")]
        public string headFirstDecubitusRight { get; set; }

        [XmlElement("headFirstProne")]
        public string headFirstProne { get; set; }

        [XmlElement("headFirstSupine")]
        public string headFirstSupine { get; set; }

        /// <summary>
        /// View labels. rightlateral and rightlateralDecubitus have lower-case l in lateral, unlike
        /// leftLateral. The file has to match each spelling exactly.
        /// </summary>
        [XmlElement("anteriorPosterior")]
        public string anteriorPosterior { get; set; }            

        [XmlElement("leftLateral")]
        public string leftLateral { get; set; }

        [XmlElement("leftLateralDecubitus")]
        public string leftLateralDecubitus { get; set; }

        [XmlElement("leftLateralOblique")]
        public string leftLateralOblique { get; set; }

        [XmlElement("posteriorAnterior")]
        public string posteriorAnterior { get; set; }

        [XmlElement("rightlateral")]
        public string rightlateral { get; set; }

        [XmlElement("rightlateralDecubitus")]
        public string rightlateralDecubitus { get; set; }

        [XmlElement("rightLateralOblique")]
        public string rightLateralOblique { get; set; }

        #region General
        /// <summary>
        /// Short general labels. Like every region here, this one is a source grouping only.
        /// </summary>
        [XmlElement("both")]
        public string both { get; set; }

        [XmlElement("left")]
        public string left { get; set; }

        [XmlElement("right")]
        public string right { get; set; }

        [XmlElement("unavailable")]
        public string unavailable { get; set; }
        #endregion

        #region Urology
        /// <summary>
        /// Urology texts. Urology and uroProtocols differ in case at the start, and each must
        /// appear with exactly the capitals shown.
        /// </summary>
        [XmlElement("wrongUROPreset")]
        public string wrongUROPreset { get; set; }

        [XmlElement("notInUrologyPosition")]
        public string notInUrologyPosition { get; set; }

        [XmlElement("loadUROPreset")]
        public string loadUROPreset { get; set; }

        [XmlElement("Urology")]
        public string Urology { get; set; }

        [XmlElement("uroProtocols")]
        public string uroProtocols { get; set; }
        #endregion

        /// <summary>
        /// Table errors 166 to 178 without gaps. Nothing is declared for 163 to 165, and 179 is
        /// absent before tableError180 further down.
        /// </summary>
        [XmlElement("tableError166")]
        public string tableError166 { get; set; }

        [XmlElement("tableError167")]
        public string tableError167 { get; set; }

        [XmlElement("tableError168")]
        public string tableError168 { get; set; }

        [XmlElement("tableError169")]
        public string tableError169 { get; set; }

        [XmlElement("tableError170")]
        public string tableError170 { get; set; }

        [XmlElement("tableError171")]
        public string tableError171 { get; set; }

        [XmlElement("tableError172")]
        public string tableError172 { get; set; }

        [XmlElement("tableError173")]
        public string tableError173 { get; set; }

        [XmlElement("tableError174")]
        public string tableError174 { get; set; }

        [XmlElement("tableError175")]
        public string tableError175 { get; set; }

        [XmlElement("tableError176")]
        public string tableError176 { get; set; }

        [XmlElement("tableError177")]
        public string tableError177 { get; set; }

        [XmlElement("tableError178")]
        public string tableError178 { get; set; }

        /// <summary>
        /// Table warnings 126 to 135 without gaps. No numbers from 136 to 146 are declared before
        /// tableWarning147 at the end of the class.
        /// </summary>
        [XmlElement("tableWarning126")]
        public string tableWarning126 { get; set; }

        [XmlElement("tableWarning127")]
        public string tableWarning127 { get; set; }

        [XmlElement("tableWarning128")]
        public string tableWarning128 { get; set; }

        [XmlElement("tableWarning129")]
        public string tableWarning129 { get; set; }

        [XmlElement("tableWarning130")]
        public string tableWarning130 { get; set; }

        [XmlElement("tableWarning131")]
        public string tableWarning131 { get; set; }

        [XmlElement("tableWarning132")]
        public string tableWarning132 { get; set; }

        [XmlElement("tableWarning133")]
        public string tableWarning133 { get; set; }

        [XmlElement("tableWarning134")]
        public string tableWarning134 { get; set; }

        [XmlElement("tableWarning135")]
        public string tableWarning135 { get; set; }

        /// <summary>
        /// Named messages placed between numbered table keys. The metadata keys begin with capitals
        /// and must be matched that way.
        /// </summary>
        [XmlElement("geneProtocolFailure")]
        public string geneProtocolFailure { get; set; }

        [XmlElement("stitchingManualStep")]
        public string stitchingManualStep { get; set; }

        [XmlElement("RetryMetadataDownload")]
        public string RetryMetadataDownload { get; set; }

        /// <summary>
        /// A lone table error between the metadata messages, read by its exact name.
        /// </summary>
        [XmlElement("tableError180")]
        public string tableError180 { get; set; }

        [XmlElement("MetadataProcessingError")]
        public string MetadataProcessingError { get; set; }

        [XmlElement("RetryMetadataUpload")]
        public string RetryMetadataUpload { get; set; }

        //Ajout des protocoles de Tomos
        [XmlElement("tomosProtocols")]
        public string tomosProtocols { get; set; }

        /// <summary>
        /// Tomosynthesis labels. tomosProtocols above and tomosAmplitude here are separate from the
        /// tomo and tomography keys earlier in the class.
        /// </summary>
        [XmlElement("tomosAmplitude")]
        public string tomosAmplitude { get; set; }

        /// <summary>
        /// Table errors 186 to 195 without gaps. 181 to 185 have no property.
        /// </summary>
        [XmlElement("tableError186")]
        public string tableError186 { get; set; }

        [XmlElement("tableError187")]
        public string tableError187 { get; set; }

        [XmlElement("tableError188")]
        public string tableError188 { get; set; }

        [XmlElement("tableError189")]
        public string tableError189 { get; set; }

        [XmlElement("tableError190")]
        public string tableError190 { get; set; }

        [XmlElement("tableError191")]
        public string tableError191 { get; set; }

        [XmlElement("tableError192")]
        public string tableError192 { get; set; }

        [XmlElement("tableError193")]
        public string tableError193 { get; set; }

        [XmlElement("tableError194")]
        public string tableError194 { get; set; }

        [XmlElement("tableError195")]
        public string tableError195 { get; set; }


        /// <summary>
        /// Table errors 196 to 201. There is no tableError202, so the next block starts at 203.
        /// </summary>
        [XmlElement("tableError196")]
        public string tableError196 { get; set; }

        [XmlElement("tableError197")]
        public string tableError197 { get; set; }

        [XmlElement("tableError198")]
        public string tableError198 { get; set; }

        [XmlElement("tableError199")]
        public string tableError199 { get; set; }

        [XmlElement("tableError200")]
        public string tableError200 { get; set; }

        [XmlElement("tableError201")]
        public string tableError201 { get; set; }


        /// <summary>
        /// Table errors 203 to 214. tableError215 has no property, so the series resumes at 216.
        /// </summary>
        [XmlElement("tableError203")]
        public string tableError203 { get; set; }

        [XmlElement("tableError204")]
        public string tableError204 { get; set; }

        [XmlElement("tableError205")]
        public string tableError205 { get; set; }

        [XmlElement("tableError206")]
        public string tableError206 { get; set; }

        [XmlElement("tableError207")]
        public string tableError207 { get; set; }

        [XmlElement("tableError208")]
        public string tableError208 { get; set; }

        [XmlElement("tableError209")]
        public string tableError209 { get; set; }

        [XmlElement("tableError210")]
        public string tableError210 { get; set; }

        [XmlElement("tableError211")]
        public string tableError211 { get; set; }

        [XmlElement("tableError212")]
        public string tableError212 { get; set; }

        [XmlElement("tableError213")]
        public string tableError213 { get; set; }

        [XmlElement("tableError214")]
        public string tableError214 { get; set; }



        /// <summary>
        /// Table errors 216 to 221, followed directly by 223.
        /// </summary>
        [XmlElement("tableError216")]
        public string tableError216 { get; set; }

        [XmlElement("tableError217")]
        public string tableError217 { get; set; }

        [XmlElement("tableError218")]
        public string tableError218 { get; set; }

        [XmlElement("tableError219")]
        public string tableError219 { get; set; }

        [XmlElement("tableError220")]
        public string tableError220 { get; set; }

        [XmlElement("tableError221")]
        public string tableError221 { get; set; }


        /// <summary>
        /// Table errors 223 to 225. Number 226 has no key, and 227 is split into two elements
        /// below.
        /// </summary>
        [XmlElement("tableError223")]
        public string tableError223 { get; set; }

        [XmlElement("tableError224")]
        public string tableError224 { get; set; }

        [XmlElement("tableError225")]
        public string tableError225 { get; set; }

        /// <summary>
        /// tableError227 is held as two separate elements, one with a _pre suffix and one with a
        /// _post suffix. Nothing in this class joins them, and either can be null on its own if a
        /// file omits it.
        /// </summary>
        [XmlElement("tableError227_pre")]
        public string tableError227_pre { get; set; }

        [XmlElement("tableError227_post")]
        public string tableError227_post { get; set; }

        /// <summary>
        /// Table errors 231 to 236. 228 to 230 have no property.
        /// </summary>
        [XmlElement("tableError231")]
        public string tableError231 { get; set; }

        [XmlElement("tableError232")]
        public string tableError232 { get; set; }

        [XmlElement("tableError233")]
        public string tableError233 { get; set; }

        [XmlElement("tableError234")]
        public string tableError234 { get; set; }

        [XmlElement("tableError235")]
        public string tableError235 { get; set; }

        [XmlElement("tableError236")]
        public string tableError236 { get; set; }

        /// <summary>
        /// tableWarning147 is read as one plain element like the other warnings.
        /// </summary>
        [XmlElement("tableWarning147")]
        public string tableWarning147 { get; set; }
        /// <summary>
        /// tableWarning148 is split into _pre and _post elements, like tableError227, and each half
        /// is filled independently.
        /// </summary>
        [XmlElement("tableWarning148_pre")]
        public string tableWarning148_pre { get; set; }
        /// <summary>
        /// Last key in the class. Text for this half comes only from an element named
        /// tableWarning148_post, and it stays null if the file lacks that element.
        /// </summary>
        [XmlElement("tableWarning148_post")]
        public string tableWarning148_post { get; set; }

    

    
    }
}
