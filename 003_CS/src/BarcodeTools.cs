/*
 * Decodes scanned barcode text into an Info128 record. It handles GS1-128 application identifiers,
 * PPN data segments, HIBC strings, weighted EAN-13 codes and a separator-delimited internal
 * format, and offers static EAN-8 and EAN-13 check-digit helpers. Each public parse method splits
 * its input into segments and hands every segment to a private extractor (vytez, vytezPPN or
 * vytezHIBC), which fills fields on one shared Info128; vytez also returns the unread remainder so
 * the caller can loop until a segment is used up. The constructor fills the lookup tables the
 * extractors read: lengths of GS1 identifiers that are skipped rather than decoded, HIBC character
 * values for the modulo 43 check, and ISO numeric country codes that callers can extend through
 * PridejZemi. In the GS1, PPN and HIBC parsers, an exception or a result with none of the main
 * fields set yields null rather than a partial Info128.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using TorteFen;
using static TorteFen.cExtensions;

namespace TorteFen
{
    /// <summary>
    /// Instances hold mutable lookup tables and a culture clone filled by the constructor.
    /// VlastniZemePuvodu is public, so callers may extend it or swap it for their own dictionary.
    /// </summary>
    public class BarcodeTools
    {
        /// <summary>
        /// Maps a GS1 application identifier to the total length of the identifier plus its data.
        /// For example, "00" is 2 + 18 = 20 and "01" is 2 + 14 = 16. Only the fallback branch of
        /// vytez reads it, to step over identifiers that have no dedicated branch.
        /// </summary>
        private Dictionary<string, int> EAN128prefixes = new Dictionary<string, int>();
        /// <summary>
        /// Values 36 to 42 for the seven HIBC special characters. They continue the 0 to 35 range
        /// that getValueForCharHIBC gives digits and letters, so 43 symbols feed the modulo 43
        /// check.
        /// </summary>
        private Dictionary<int, int> specHIBC = new Dictionary<int, int>();
        /// <summary>
        /// Built-in table from ISO 3166 numeric country code to two-letter code. vytez looks here
        /// before VlastniZemePuvodu when decoding identifier 422.
        /// </summary>
        private Dictionary<int, string> CiselnikZemiPuvodu = new Dictionary<int, string>();
        /// <summary>
        /// Extra country codes added through PridejZemi or passed to the second constructor.
        /// PridejZemi only adds codes absent from both tables, so a built-in code is never shadowed
        /// here.
        /// </summary>
        public Dictionary<int, string> VlastniZemePuvodu = new Dictionary<int, string>();
        /// <summary>
        /// A writable copy is needed because the shared invariant culture is read-only, so its
        /// calendar's two-digit year limit cannot be changed in place. Every yy parse that passes
        /// this clone uses the widened window set in the constructor.
        /// </summary>
        private System.Globalization.CultureInfo clonedInvariantCulture = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();

        /// <summary>
        /// Fills the three lookup tables. Dictionary.Add throws on a repeated key, so each entry
        /// added here must be unique or construction fails.
        /// </summary>
        public BarcodeTools()
        {
            // Two-digit years now map into the hundred years ending fifty years after the current
            // year. A yy up to fifty years ahead of now is read as a future year rather than one
            // in the last century. Only parses that pass clonedInvariantCulture see this; those
            // given the plain InvariantCulture keep its default window.
            clonedInvariantCulture.DateTimeFormat.Calendar.TwoDigitYearMax = DateTime.Now.Year + 50;

            // With these values '+' counts as 41 and '$' as 39 in getChecksumHIBC.
            specHIBC.Add((int)'-', 36);
            specHIBC.Add((int)'.', 37);
            specHIBC.Add((int)' ', 38);
            specHIBC.Add((int)'$', 39);
            specHIBC.Add((int)'/', 40);
            specHIBC.Add((int)'+', 41);
            specHIBC.Add((int)'%', 42);

            // standardní údaje stanovené ISO
            EAN128prefixes.Add("00", 20);
            // Fixed-length identifiers store identifier length plus data length: 01 and 02 carry
            // fourteen digits, giving 16.
            EAN128prefixes.Add("01", 16);
            EAN128prefixes.Add("02", 16);
            EAN128prefixes.Add("10", 22); //22 je spravná délka - protože maxDelka na šířku je 20
            EAN128prefixes.Add("11", 8);
            EAN128prefixes.Add("12", 8);
            EAN128prefixes.Add("13", 8);
            EAN128prefixes.Add("15", 8);
            EAN128prefixes.Add("17", 8);
            EAN128prefixes.Add("20", 4);
            EAN128prefixes.Add("21", 23); //23 je správná délka - protože maxDelka na šířku je 20
            EAN128prefixes.Add("22", 31);
            EAN128prefixes.Add("23", 21);
            EAN128prefixes.Add("240", 33); //asi 33
            EAN128prefixes.Add("241", 33); //asi 33
            EAN128prefixes.Add("242", 9);
            EAN128prefixes.Add("250", 33); //asi 33
            EAN128prefixes.Add("251", 33); //asi 33
            EAN128prefixes.Add("253", 20);
            EAN128prefixes.Add("254", 23); //asi 23
            EAN128prefixes.Add("255", 28);
            EAN128prefixes.Add("30", 10);
            // The 31x to 36x identifiers are three digits, a decimal-position digit and six data
            // digits, 10 in total. vytez decodes 310 and 311 itself, so only the others use this
            // length.
            EAN128prefixes.Add("310", 10);
            EAN128prefixes.Add("311", 10);
            EAN128prefixes.Add("312", 10);
            EAN128prefixes.Add("313", 10);
            EAN128prefixes.Add("314", 10);
            EAN128prefixes.Add("315", 10);
            EAN128prefixes.Add("316", 10);
            EAN128prefixes.Add("320", 10);
            EAN128prefixes.Add("321", 10);
            EAN128prefixes.Add("322", 10);
            EAN128prefixes.Add("323", 10);
            EAN128prefixes.Add("324", 10);
            EAN128prefixes.Add("325", 10);
            EAN128prefixes.Add("326", 10);
            EAN128prefixes.Add("327", 10);
            EAN128prefixes.Add("328", 10);
            EAN128prefixes.Add("329", 10);
            EAN128prefixes.Add("330", 10);
            EAN128prefixes.Add("331", 10);
            EAN128prefixes.Add("332", 10);
            EAN128prefixes.Add("333", 10);
            EAN128prefixes.Add("334", 10);
            EAN128prefixes.Add("335", 10);
            EAN128prefixes.Add("336", 10);
            EAN128prefixes.Add("340", 10);
            EAN128prefixes.Add("341", 10);
            EAN128prefixes.Add("342", 10);
            EAN128prefixes.Add("343", 10);
            EAN128prefixes.Add("344", 10);
            EAN128prefixes.Add("345", 10);
            EAN128prefixes.Add("346", 10);
            EAN128prefixes.Add("347", 10);
            EAN128prefixes.Add("348", 10);
            EAN128prefixes.Add("349", 10);
            EAN128prefixes.Add("350", 10);
            EAN128prefixes.Add("351", 10);
            EAN128prefixes.Add("352", 10);
            EAN128prefixes.Add("353", 10);
            EAN128prefixes.Add("354", 10);
            EAN128prefixes.Add("355", 10);
            EAN128prefixes.Add("356", 10);
            EAN128prefixes.Add("357", 10);
            EAN128prefixes.Add("360", 10);
            EAN128prefixes.Add("361", 10);
            EAN128prefixes.Add("362", 10);
            EAN128prefixes.Add("363", 10);
            EAN128prefixes.Add("364", 10);
            EAN128prefixes.Add("365", 10);
            EAN128prefixes.Add("366", 10);
            EAN128prefixes.Add("367", 10);
            EAN128prefixes.Add("368", 10);
            EAN128prefixes.Add("369", 10);
            EAN128prefixes.Add("37", 10);
            // vytez handles 390 and 392 in their own branches and steps 16 characters there, so
            // only 391 and 393 use the lengths listed here.
            EAN128prefixes.Add("390", 19);
            EAN128prefixes.Add("391", 22);
            EAN128prefixes.Add("392", 19);
            EAN128prefixes.Add("393", 22); //22 
            EAN128prefixes.Add("400", 33); //33
            EAN128prefixes.Add("401", 33); //33
            EAN128prefixes.Add("402", 20);
            EAN128prefixes.Add("403", 33);
            EAN128prefixes.Add("410", 16);
            EAN128prefixes.Add("411", 16);
            EAN128prefixes.Add("412", 16);
            EAN128prefixes.Add("413", 16);
            EAN128prefixes.Add("414", 16);
            EAN128prefixes.Add("420", 23); //tohle je opravdu 23
            EAN128prefixes.Add("421", 18);
            EAN128prefixes.Add("422", 6);
            EAN128prefixes.Add("423", 18);
            EAN128prefixes.Add("424", 6);
            EAN128prefixes.Add("425", 6);
            EAN128prefixes.Add("426", 6);
            EAN128prefixes.Add("50", 32);
            EAN128prefixes.Add("7001", 17);
            EAN128prefixes.Add("7002", 34); //asi 34
            EAN128prefixes.Add("7003", 14);
            EAN128prefixes.Add("7004", 8);
            EAN128prefixes.Add("703", 34); //asi 34
            EAN128prefixes.Add("710", 20);
            EAN128prefixes.Add("711", 20);
            EAN128prefixes.Add("712", 20);
            EAN128prefixes.Add("713", 20);
            EAN128prefixes.Add("714", 20);
            EAN128prefixes.Add("715", 20);
            EAN128prefixes.Add("8001", 18);
            EAN128prefixes.Add("8002", 24); //asi 24
            EAN128prefixes.Add("8003", 34); //asi 34
            EAN128prefixes.Add("8004", 34); //asi 34
            EAN128prefixes.Add("8005", 10);
            EAN128prefixes.Add("8006", 22);
            EAN128prefixes.Add("8007", 34); //asi 34
            EAN128prefixes.Add("8008", 16);
            EAN128prefixes.Add("8018", 22);
            EAN128prefixes.Add("8020", 29);
            EAN128prefixes.Add("8100", 10);
            EAN128prefixes.Add("8101", 14);
            EAN128prefixes.Add("8102", 6);
            EAN128prefixes.Add("8110", 34);
            // This is the longest entry. A remainder no longer than the listed length is consumed
            // whole by the fallback in vytez.
            EAN128prefixes.Add("8200", 74);
            EAN128prefixes.Add("90", 32);
            EAN128prefixes.Add("91", 32);
            EAN128prefixes.Add("92", 32);
            EAN128prefixes.Add("93", 32);
            EAN128prefixes.Add("94", 32);
            EAN128prefixes.Add("95", 32);
            EAN128prefixes.Add("96", 32);
            EAN128prefixes.Add("97", 32);
            EAN128prefixes.Add("98", 32);
            EAN128prefixes.Add("99", 32);

            // ISO 3166 numeric codes. C# has no octal literals, so a leading zero as in 010 or 090
            // still means ten or ninety.
            CiselnikZemiPuvodu.Add(004, "AF");
            CiselnikZemiPuvodu.Add(008, "AL");
            CiselnikZemiPuvodu.Add(012, "DZ");
            CiselnikZemiPuvodu.Add(016, "AS");
            CiselnikZemiPuvodu.Add(020, "AD");
            CiselnikZemiPuvodu.Add(024, "AO");
            CiselnikZemiPuvodu.Add(660, "AI");
            CiselnikZemiPuvodu.Add(010, "AQ");
            CiselnikZemiPuvodu.Add(028, "AG");
            CiselnikZemiPuvodu.Add(032, "AR");
            CiselnikZemiPuvodu.Add(051, "AM");
            CiselnikZemiPuvodu.Add(533, "AW");
            CiselnikZemiPuvodu.Add(036, "AU");
            CiselnikZemiPuvodu.Add(040, "AT");
            CiselnikZemiPuvodu.Add(031, "AZ");
            CiselnikZemiPuvodu.Add(044, "BS");
            CiselnikZemiPuvodu.Add(048, "BH");
            CiselnikZemiPuvodu.Add(050, "BD");
            CiselnikZemiPuvodu.Add(052, "BB");
            CiselnikZemiPuvodu.Add(112, "BY");
            CiselnikZemiPuvodu.Add(056, "BE");
            CiselnikZemiPuvodu.Add(084, "BZ");
            CiselnikZemiPuvodu.Add(204, "BJ");
            CiselnikZemiPuvodu.Add(060, "BM");
            CiselnikZemiPuvodu.Add(064, "BT");
            CiselnikZemiPuvodu.Add(068, "BO");
            CiselnikZemiPuvodu.Add(535, "BQ");
            CiselnikZemiPuvodu.Add(070, "BA");
            CiselnikZemiPuvodu.Add(072, "BW");
            CiselnikZemiPuvodu.Add(074, "BV");
            CiselnikZemiPuvodu.Add(076, "BR");
            CiselnikZemiPuvodu.Add(086, "IO");
            CiselnikZemiPuvodu.Add(096, "BN");
            CiselnikZemiPuvodu.Add(100, "BG");
            CiselnikZemiPuvodu.Add(854, "BF");
            CiselnikZemiPuvodu.Add(108, "BI");
            CiselnikZemiPuvodu.Add(132, "CV");
            CiselnikZemiPuvodu.Add(116, "KH");
            CiselnikZemiPuvodu.Add(120, "CM");
            CiselnikZemiPuvodu.Add(124, "CA");
            CiselnikZemiPuvodu.Add(136, "KY");
            CiselnikZemiPuvodu.Add(140, "CF");
            CiselnikZemiPuvodu.Add(148, "TD");
            CiselnikZemiPuvodu.Add(152, "CL");
            CiselnikZemiPuvodu.Add(156, "CN");
            CiselnikZemiPuvodu.Add(162, "CX");
            CiselnikZemiPuvodu.Add(166, "CC");
            CiselnikZemiPuvodu.Add(170, "CO");
            CiselnikZemiPuvodu.Add(174, "KM");
            CiselnikZemiPuvodu.Add(180, "CD");
            CiselnikZemiPuvodu.Add(178, "CG");
            CiselnikZemiPuvodu.Add(184, "CK");
            CiselnikZemiPuvodu.Add(188, "CR");
            CiselnikZemiPuvodu.Add(191, "HR");
            CiselnikZemiPuvodu.Add(192, "CU");
            CiselnikZemiPuvodu.Add(531, "CW");
            CiselnikZemiPuvodu.Add(196, "CY");
            CiselnikZemiPuvodu.Add(203, "CZ");
            CiselnikZemiPuvodu.Add(384, "CI");
            CiselnikZemiPuvodu.Add(208, "DK");
            CiselnikZemiPuvodu.Add(262, "DJ");
            CiselnikZemiPuvodu.Add(212, "DM");
            CiselnikZemiPuvodu.Add(214, "DO");
            CiselnikZemiPuvodu.Add(218, "EC");
            CiselnikZemiPuvodu.Add(818, "EG");
            CiselnikZemiPuvodu.Add(222, "SV");
            CiselnikZemiPuvodu.Add(226, "GQ");
            CiselnikZemiPuvodu.Add(232, "ER");
            CiselnikZemiPuvodu.Add(233, "EE");
            CiselnikZemiPuvodu.Add(748, "SZ");
            CiselnikZemiPuvodu.Add(231, "ET");
            CiselnikZemiPuvodu.Add(238, "FK");
            CiselnikZemiPuvodu.Add(234, "FO");
            CiselnikZemiPuvodu.Add(242, "FJ");
            CiselnikZemiPuvodu.Add(246, "FI");
            CiselnikZemiPuvodu.Add(250, "FR");
            CiselnikZemiPuvodu.Add(254, "GF");
            CiselnikZemiPuvodu.Add(258, "PF");
            CiselnikZemiPuvodu.Add(260, "TF");
            CiselnikZemiPuvodu.Add(266, "GA");
            CiselnikZemiPuvodu.Add(270, "GM");
            CiselnikZemiPuvodu.Add(268, "GE");
            CiselnikZemiPuvodu.Add(276, "DE");
            CiselnikZemiPuvodu.Add(288, "GH");
            CiselnikZemiPuvodu.Add(292, "GI");
            CiselnikZemiPuvodu.Add(300, "GR");
            CiselnikZemiPuvodu.Add(304, "GL");
            CiselnikZemiPuvodu.Add(308, "GD");
            CiselnikZemiPuvodu.Add(312, "GP");
            CiselnikZemiPuvodu.Add(316, "GU");
            CiselnikZemiPuvodu.Add(320, "GT");
            CiselnikZemiPuvodu.Add(831, "GG");
            CiselnikZemiPuvodu.Add(324, "GN");
            CiselnikZemiPuvodu.Add(624, "GW");
            CiselnikZemiPuvodu.Add(328, "GY");
            CiselnikZemiPuvodu.Add(332, "HT");
            CiselnikZemiPuvodu.Add(334, "HM");
            CiselnikZemiPuvodu.Add(336, "VA");
            CiselnikZemiPuvodu.Add(340, "HN");
            CiselnikZemiPuvodu.Add(344, "HK");
            CiselnikZemiPuvodu.Add(348, "HU");
            CiselnikZemiPuvodu.Add(352, "IS");
            CiselnikZemiPuvodu.Add(356, "IN");
            CiselnikZemiPuvodu.Add(360, "ID");
            CiselnikZemiPuvodu.Add(364, "IR");
            CiselnikZemiPuvodu.Add(368, "IQ");
            CiselnikZemiPuvodu.Add(372, "IE");
            CiselnikZemiPuvodu.Add(833, "IM");
            CiselnikZemiPuvodu.Add(376, "IL");
            CiselnikZemiPuvodu.Add(380, "IT");
            CiselnikZemiPuvodu.Add(388, "JM");
            CiselnikZemiPuvodu.Add(392, "JP");
            CiselnikZemiPuvodu.Add(832, "JE");
            CiselnikZemiPuvodu.Add(400, "JO");
            CiselnikZemiPuvodu.Add(398, "KZ");
            CiselnikZemiPuvodu.Add(404, "KE");
            CiselnikZemiPuvodu.Add(296, "KI");
            CiselnikZemiPuvodu.Add(408, "KP");
            CiselnikZemiPuvodu.Add(410, "KR");
            CiselnikZemiPuvodu.Add(414, "KW");
            CiselnikZemiPuvodu.Add(417, "KG");
            CiselnikZemiPuvodu.Add(418, "LA");
            CiselnikZemiPuvodu.Add(428, "LV");
            CiselnikZemiPuvodu.Add(422, "LB");
            CiselnikZemiPuvodu.Add(426, "LS");
            CiselnikZemiPuvodu.Add(430, "LR");
            CiselnikZemiPuvodu.Add(434, "LY");
            CiselnikZemiPuvodu.Add(438, "LI");
            CiselnikZemiPuvodu.Add(440, "LT");
            CiselnikZemiPuvodu.Add(442, "LU");
            CiselnikZemiPuvodu.Add(446, "MO");
            CiselnikZemiPuvodu.Add(450, "MG");
            CiselnikZemiPuvodu.Add(454, "MW");
            CiselnikZemiPuvodu.Add(458, "MY");
            CiselnikZemiPuvodu.Add(462, "MV");
            CiselnikZemiPuvodu.Add(466, "ML");
            CiselnikZemiPuvodu.Add(470, "MT");
            CiselnikZemiPuvodu.Add(584, "MH");
            CiselnikZemiPuvodu.Add(474, "MQ");
            CiselnikZemiPuvodu.Add(478, "MR");
            CiselnikZemiPuvodu.Add(480, "MU");
            CiselnikZemiPuvodu.Add(175, "YT");
            CiselnikZemiPuvodu.Add(484, "MX");
            CiselnikZemiPuvodu.Add(583, "FM");
            CiselnikZemiPuvodu.Add(498, "MD");
            CiselnikZemiPuvodu.Add(492, "MC");
            CiselnikZemiPuvodu.Add(496, "MN");
            CiselnikZemiPuvodu.Add(499, "ME");
            CiselnikZemiPuvodu.Add(500, "MS");
            CiselnikZemiPuvodu.Add(504, "MA");
            CiselnikZemiPuvodu.Add(508, "MZ");
            CiselnikZemiPuvodu.Add(104, "MM");
            CiselnikZemiPuvodu.Add(516, "NA");
            CiselnikZemiPuvodu.Add(520, "NR");
            CiselnikZemiPuvodu.Add(524, "NP");
            CiselnikZemiPuvodu.Add(528, "NL");
            CiselnikZemiPuvodu.Add(540, "NC");
            CiselnikZemiPuvodu.Add(554, "NZ");
            CiselnikZemiPuvodu.Add(558, "NI");
            CiselnikZemiPuvodu.Add(562, "NE");
            CiselnikZemiPuvodu.Add(566, "NG");
            CiselnikZemiPuvodu.Add(570, "NU");
            CiselnikZemiPuvodu.Add(574, "NF");
            CiselnikZemiPuvodu.Add(580, "MP");
            CiselnikZemiPuvodu.Add(578, "NO");
            CiselnikZemiPuvodu.Add(512, "OM");
            CiselnikZemiPuvodu.Add(586, "PK");
            CiselnikZemiPuvodu.Add(585, "PW");
            CiselnikZemiPuvodu.Add(275, "PS");
            CiselnikZemiPuvodu.Add(591, "PA");
            CiselnikZemiPuvodu.Add(598, "PG");
            CiselnikZemiPuvodu.Add(600, "PY");
            CiselnikZemiPuvodu.Add(604, "PE");
            CiselnikZemiPuvodu.Add(608, "PH");
            CiselnikZemiPuvodu.Add(612, "PN");
            CiselnikZemiPuvodu.Add(616, "PL");
            CiselnikZemiPuvodu.Add(620, "PT");
            CiselnikZemiPuvodu.Add(630, "PR");
            CiselnikZemiPuvodu.Add(634, "QA");
            CiselnikZemiPuvodu.Add(807, "MK");
            CiselnikZemiPuvodu.Add(642, "RO");
            CiselnikZemiPuvodu.Add(643, "RU");
            CiselnikZemiPuvodu.Add(646, "RW");
            CiselnikZemiPuvodu.Add(638, "RE");
            CiselnikZemiPuvodu.Add(652, "BL");
            CiselnikZemiPuvodu.Add(654, "SH");
            CiselnikZemiPuvodu.Add(659, "KN");
            CiselnikZemiPuvodu.Add(662, "LC");
            CiselnikZemiPuvodu.Add(663, "MF");
            CiselnikZemiPuvodu.Add(666, "PM");
            CiselnikZemiPuvodu.Add(670, "VC");
            CiselnikZemiPuvodu.Add(882, "WS");
            CiselnikZemiPuvodu.Add(674, "SM");
            CiselnikZemiPuvodu.Add(678, "ST");
            CiselnikZemiPuvodu.Add(682, "SA");
            CiselnikZemiPuvodu.Add(686, "SN");
            CiselnikZemiPuvodu.Add(688, "RS");
            CiselnikZemiPuvodu.Add(690, "SC");
            CiselnikZemiPuvodu.Add(694, "SL");
            CiselnikZemiPuvodu.Add(702, "SG");
            CiselnikZemiPuvodu.Add(534, "SX");
            CiselnikZemiPuvodu.Add(703, "SK");
            CiselnikZemiPuvodu.Add(705, "SI");
            CiselnikZemiPuvodu.Add(090, "SB");
            CiselnikZemiPuvodu.Add(706, "SO");
            CiselnikZemiPuvodu.Add(710, "ZA");
            CiselnikZemiPuvodu.Add(239, "GS");
            CiselnikZemiPuvodu.Add(728, "SS");
            CiselnikZemiPuvodu.Add(724, "ES");
            CiselnikZemiPuvodu.Add(144, "LK");
            CiselnikZemiPuvodu.Add(729, "SD");
            CiselnikZemiPuvodu.Add(740, "SR");
            CiselnikZemiPuvodu.Add(744, "SJ");
            CiselnikZemiPuvodu.Add(752, "SE");
            CiselnikZemiPuvodu.Add(756, "CH");
            CiselnikZemiPuvodu.Add(760, "SY");
            CiselnikZemiPuvodu.Add(158, "TW");
            CiselnikZemiPuvodu.Add(762, "TJ");
            CiselnikZemiPuvodu.Add(834, "TZ");
            CiselnikZemiPuvodu.Add(764, "TH");
            CiselnikZemiPuvodu.Add(626, "TL");
            CiselnikZemiPuvodu.Add(768, "TG");
            CiselnikZemiPuvodu.Add(772, "TK");
            CiselnikZemiPuvodu.Add(776, "TO");
            CiselnikZemiPuvodu.Add(780, "TT");
            CiselnikZemiPuvodu.Add(788, "TN");
            CiselnikZemiPuvodu.Add(792, "TR");
            CiselnikZemiPuvodu.Add(795, "TM");
            CiselnikZemiPuvodu.Add(796, "TC");
            CiselnikZemiPuvodu.Add(798, "TV");
            CiselnikZemiPuvodu.Add(800, "UG");
            CiselnikZemiPuvodu.Add(804, "UA");
            CiselnikZemiPuvodu.Add(784, "AE");
            CiselnikZemiPuvodu.Add(826, "GB");
            CiselnikZemiPuvodu.Add(581, "UM");
            CiselnikZemiPuvodu.Add(840, "US");
            CiselnikZemiPuvodu.Add(858, "UY");
            CiselnikZemiPuvodu.Add(860, "UZ");
            CiselnikZemiPuvodu.Add(548, "VU");
            CiselnikZemiPuvodu.Add(862, "VE");
            CiselnikZemiPuvodu.Add(704, "VN");
            CiselnikZemiPuvodu.Add(092, "VG");
            CiselnikZemiPuvodu.Add(850, "VI");
            CiselnikZemiPuvodu.Add(876, "WF");
            CiselnikZemiPuvodu.Add(732, "EH");
            CiselnikZemiPuvodu.Add(887, "YE");
            CiselnikZemiPuvodu.Add(894, "ZM");
            CiselnikZemiPuvodu.Add(716, "ZW");
            CiselnikZemiPuvodu.Add(248, "AX");

        }
        /// <summary>
        /// Runs the parameterless constructor first so every table is filled, then replaces the
        /// empty VlastniZemePuvodu with the caller's dictionary object itself. Later PridejZemi
        /// calls therefore add to the same dictionary the caller holds.
        /// </summary>
        public BarcodeTools(Dictionary<int, string> VlastniZemePuvodu) : this()
        {
            this.VlastniZemePuvodu = VlastniZemePuvodu;
        }


        /// <summary>
        /// Registers an extra country code for identifier 422 lookups and returns true when it was
        /// added. It returns false and changes nothing when ISO is -1 or already present in either
        /// table. For example, PridejZemi(203, ...) returns false because 203 is built in.
        /// </summary>
        public bool PridejZemi(int ISO, string IDS)
        {
            if (ISO != -1 && !CiselnikZemiPuvodu.ContainsKey(ISO) && !VlastniZemePuvodu.ContainsKey(ISO))
            {
                VlastniZemePuvodu.Add(ISO, IDS);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Accepts GS1-128 text with raw GS (char 29) separators or in human-readable form with
        /// parentheses around identifiers. It returns null for blank input, a valid EAN-8 or
        /// EAN-13, fewer than 8 characters, a segment holding an identifier vytez cannot place, any
        /// exception, or a result with no main field set. ignoreTailZeroInSerial trims trailing
        /// zeros from serial and batch. splitOnlyFNC1 keeps '%' and '(' as data, and ignoreBadExp
        /// turns an unparsable expiry into today's date.
        /// </summary>
        public Info128 parseGS1128(string data, bool ignoreTailZeroInSerial = false, bool splitOnlyFNC1 = false, bool ignoreBadExp = false)
        {
            if (string.IsNullOrWhiteSpace(data))
                return null;
            else if (isEAN(data))
            {
                return null;
            }
            else if (data.Length < 8)
                return null;
            else
            {
                Info128 info = new Info128();
                info.typKodu = TypKodu.GS1128;
                try
                {
                    // Trimming happens after isEAN and the length test, so those checks see the
                    // untrimmed text.
                    data = data.Trim();
                    string[] segmenty;
                    // With splitOnlyFNC1, only GS ends a segment. Otherwise '%' and '(' split too,
                    // so "(01)123(10)ABC" yields "", "01)123" and "10)ABC"; the empty first
                    // segment never enters the while loop.
                    if (splitOnlyFNC1)
                        segmenty = data.Split(new char[] { (char)29 });
                    else
                        segmenty = data.Split(new char[] { '%', '(', (char)29 });
                    foreach (string segment in segmenty)
                    {
                        string zbytek = segment;
                        // Each vytez call consumes one identifier with its data and hands back the
                        // rest. For an unknown identifier it returns false with the text
                        // unchanged, and the null return below is what stops this loop.
                        while (zbytek.Length > 0)
                        {
                            // Removes the closing parenthesis left after splitting on '(', so
                            // "01)00012345678905" becomes "0100012345678905". A '(' that was not
                            // used as a split character is dropped as well.
                            if (zbytek.Contains(")"))
                            {
                                zbytek = zbytek.Replace(")", "").Replace("(", "");
                            }
                            if (!vytez(zbytek, out zbytek, ref info, ignoreBadExp))
                                return null;
                        }
                    }
                    // With ignoreTailZeroInSerial, "AB1200" becomes "AB12" and an all-zero value
                    // becomes empty.
                    if (!string.IsNullOrWhiteSpace(info.serial) & ignoreTailZeroInSerial)
                        info.serial = info.serial.TrimEnd(new char[] { '0' });
                    if (!string.IsNullOrWhiteSpace(info.batch) & ignoreTailZeroInSerial)
                        info.batch = info.batch.TrimEnd(new char[] { '0' });

                    // Only these fields count as found data; NaN doubles and DateTime.MaxValue
                    // dates are treated as unset. A code carrying only a production date, price,
                    // length, country, order number or identifier 91/92 text still returns null.
                    if (string.IsNullOrWhiteSpace(info.GTIN) &&
                       string.IsNullOrWhiteSpace(info.GTINcontained) &&
                       string.IsNullOrWhiteSpace(info.serial) &&
                       string.IsNullOrWhiteSpace(info.batch) &&
                       string.IsNullOrWhiteSpace(info.SSCC) &&
                       double.IsNaN(info.count) &&
                       double.IsNaN(info.countContained) &&
                       double.IsNaN(info.netto) &&
                       info.expiration == DateTime.MaxValue &&
                       info.bestbefore == DateTime.MaxValue &&
                       string.IsNullOrWhiteSpace(info.note))
                        return null;

                    return info;
                }
                catch
                {
                    // Substring bounds, number and date parse errors, and an expiry error rethrown
                    // by vytez all end here as null.
                    return null;
                }
            }
        }

        /// <summary>
        /// Reads text that begins with the "[)&gt;" header. Segments split on GS (29) and RS (30)
        /// go to vytezPPN, which fills fields by data-identifier prefix. It returns null for blank
        /// or short input, a missing header, any exception, or a result with none of the main
        /// fields set.
        /// </summary>
        public Info128 parsePPN(string data)
        {
            if (string.IsNullOrWhiteSpace(data))
                return null;
            else if (!data.StartsWith("[)>"))
                return null;
            else if (data.Length < 8)
                return null;
            else
            {
                Info128 info = new Info128();
                info.typKodu = TypKodu.PPN;
                try
                {
                    // GS and RS both end a segment, so the header and any format marker become
                    // segments of their own, which vytezPPN ignores.
                    string[] segmenty = data.Split(new char[] { (char)29, (char)30 });
                    foreach (string segment in segmenty)
                    {
                        if (!vytezPPN(segment, info))
                            return null;
                    }

                    // This is the same emptiness test as in parseGS1128. The PPN field is not part
                    // of it, so a code holding only 9N data returns null.
                    if (string.IsNullOrWhiteSpace(info.GTIN) &&
                       string.IsNullOrWhiteSpace(info.GTINcontained) &&
                       string.IsNullOrWhiteSpace(info.serial) &&
                       string.IsNullOrWhiteSpace(info.batch) &&
                       string.IsNullOrWhiteSpace(info.SSCC) &&
                       double.IsNaN(info.count) &&
                       double.IsNaN(info.countContained) &&
                       double.IsNaN(info.netto) &&
                       info.expiration == DateTime.MaxValue &&
                       info.bestbefore == DateTime.MaxValue &&
                       string.IsNullOrWhiteSpace(info.note))
                        return null;

                    return info;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Parses separator-delimited fields: separator, item code, separator, quantity, then
        /// optionally separator and lot text. With separator "#", "#8590001#2,5#L123" gives GTIN
        /// and GTINcontained "8590001", netto, count and length 2.5, and serial and batch "L123".
        /// It returns null when data does not start with the separator or when any step inside the
        /// try throws.
        /// </summary>
        public Info128 parseInternalCode(string data, string interniOddelovac)
        {
            if (!data.StartsWith(interniOddelovac))
            {
                return null;
            }
            else
            {
                Info128 info = new Info128();

                info.typKodu = TypKodu.Interni;
                try
                {
                    // Substring(1) drops exactly one character, and the later + 1 steps do the
                    // same, so these offsets assume a one-character separator.
                    data = data.Substring(1); //skarpneme první oddělovač
                    // Without a second separator IndexOf returns -1 and Substring throws, which
                    // the catch turns into null.
                    info.GTINcontained = info.GTIN = data.Substring(0, data.IndexOf(interniOddelovac));
                    data = data.Substring(data.IndexOf(interniOddelovac) + 1);

                    if (data.Contains(interniOddelovac))
                    {
                        // The quantity may use a comma or a dot as its decimal mark, since the
                        // comma is swapped for a dot before parsing with the invariant culture. In
                        // the example, "2,5" becomes "2.5" and then 2.5.
                        info.netto = double.Parse(data.Substring(0, data.IndexOf(interniOddelovac, 1)).Replace(',', '.'), clonedInvariantCulture);
                        data = data.Substring(data.IndexOf(interniOddelovac) + 1);
                    }
                    else
                    {
                        info.netto = double.Parse(data.Replace(',', '.'), clonedInvariantCulture);
                        data = string.Empty;
                    }

                    // The single quantity is copied into count and length as well.
                    info.count = info.netto;
                    info.length = info.netto;
                    // An empty or whitespace tail leaves serial and batch null rather than empty.
                    if (!string.IsNullOrWhiteSpace(data))
                        info.serial = info.batch = data;
                    else
                        info.serial = info.batch = null;

                    return info;
                }
                catch
                {
                    return null;
                }
            }

        }

        /// <summary>
        /// Reads a 13-character variable-weight EAN that starts with 2; the check digit is not
        /// read. Characters 7 to 11 hold the weight, which is divided by 10 to the power
        /// numDecimal. For "2123456012348" with the default of 3, "01234" gives 1.234, and GTIN
        /// becomes the first six characters plus "xH", here "212345xH". There is no try block, so
        /// an exception from Tools.parseDouble reaches the caller.
        /// </summary>
        public Info128 parseWeightEAN13(string data, int numDecimal = 3)
        {
            if (data.Length != 13)
                return null;
            if (!data.StartsWith("2"))
                return null;

            Info128 info = new Info128();
            info.typKodu = TypKodu.VazenyEAN13;
            info.netto = Tools.parseDouble(data.Substring(7, 5)) / Math.Pow(10, numDecimal);
            info.GTIN = data.Substring(0, 6) + "xH";

            return info;
        }

        /// <summary>
        /// Returns the EAN-13 check digit of the first 12 digits, or -1 when the length is not 12
        /// or 13 or any character, including a present check digit, is not 0 to 9. Even positions
        /// weigh 1 and odd ones 3. For "123456789012", the even digits sum to 26 and the odd ones
        /// to 22 × 3 = 66, a total of 92, so 10 - 2 gives 8.
        /// </summary>
        public static int getChecksumEAN13(string data)
        {
            if (data.Length != 12 && data.Length != 13)
                return -1;
            else
            {
                for (int i = 0; i < data.Length; i++)
                {
                    if (data[i] < '0' || data[i] > '9')
                        return -1;
                }
                int suma = 0;
                // Only indices 0 to 11 are summed, so a 13-character input's own check digit is
                // left out and can be compared with the result.
                for (int i = 11; i >= 0; i--)
                {
                    int cislice = data[i] - '0';
                    if ((i % 2) == 0)
                        suma += cislice;
                    else
                        suma += cislice * 3;
                }

                int mod = suma % 10;
                // A sum ending in 0 yields 0 rather than 10, so the result is always a single
                // digit.
                return mod == 0 ? 0 : 10 - mod;
            }
        }

        /// <summary>
        /// Uses the same scheme for EAN-8 over the first seven digits, with the weights swapped:
        /// even positions weigh 3 and odd ones 1. For "1234567", (1+3+5+7) × 3 = 48 plus 2+4+6 = 12
        /// gives 60, so the check digit is 0. It returns -1 on a wrong length or any non-digit.
        /// </summary>
        public static int getChecksumEAN8(string data)
        {
            if (data.Length != 7 && data.Length != 8)
                return -1;
            else
            {
                for (int i = 0; i < data.Length; i++)
                {
                    if (data[i] < '0' || data[i] > '9')
                        return -1;
                }
                int suma = 0;
                for (int i = 6; i >= 0; i--)
                {
                    int cislice = data[i] - '0';
                    if ((i % 2) == 1)
                        suma += cislice;
                    else
                        suma += cislice * 3;
                }

                int mod = suma % 10;
                return mod == 0 ? 0 : 10 - mod;
            }
        }

        /// <summary>
        /// True only for 8 or 13 characters whose last character equals the computed check digit. A
        /// -1 from the checksum becomes "-1", and its '-' never equals a digit, so non-numeric
        /// input gives false. "1234567890128" and "12345670" pass.
        /// </summary>
        public static bool isEAN(string data)
        {
            if (data.Length != 8 && data.Length != 13)
                return false;
            // EAN 8
            if (data.Length == 8)
                return data[7] == getChecksumEAN8(data).ToString()[0];
            // EAN 13
            if (data.Length == 13)
                return data[12] == getChecksumEAN13(data).ToString()[0];
            return false;
        }

        /// <summary>
        /// Decodes the GS1 identifier at the start of seq into info and puts the unread rest into
        /// seqOut. The first matching branch wins, and dedicated branches come before the
        /// EAN128prefixes fallback. Fixed-length data is cut by position without length checks, so
        /// a too-short seq throws and parseGS1128 returns null. Variable-length data takes up to
        /// its maximum, so it must end at a GS separator or the end of the segment, or it absorbs
        /// the following identifiers.
        /// </summary>
        private bool vytez(string seq, out string seqOut, ref Info128 info, bool ignoreBadExp)
        {
            // Country of origin: three digits after 422. A code that is not a positive number, or
            // is found in neither table, makes the call fail. Both paths step past the six
            // characters.
            if (seq.StartsWith("422"))
            {
                int kodZeme;
                if ((kodZeme = seq.Substring(3, 3).ParseAsInt(-1)) > 0 && (CiselnikZemiPuvodu.ContainsKey(kodZeme) || VlastniZemePuvodu.ContainsKey(kodZeme)))
                {
                    // The built-in table is consulted first. PridejZemi never adds a code it
                    // already holds, so each code lives in only one table.
                    if (CiselnikZemiPuvodu.ContainsKey(kodZeme))
                        info.countryOfOrigin = new IdIdsPair(kodZeme, CiselnikZemiPuvodu[kodZeme]);
                    else if (VlastniZemePuvodu.ContainsKey(kodZeme))
                        info.countryOfOrigin = new IdIdsPair(kodZeme, VlastniZemePuvodu[kodZeme]);
                    seqOut = seq.Substring(3 + 3);
                    return true;
                }
                else
                {
                    seqOut = seq.Substring(3 + 3);
                    return false;
                }
            }
            else if (seq.StartsWith("400"))
            {
                // Up to 30 characters of data. A 40-character seq keeps characters 3 to 32 and
                // leaves the last 7 for the next call, while 33 or fewer characters take
                // everything to the end.
                if (seq.Length > 33)
                    info.customerOrderNumber = seq.Substring(3, 30);
                else
                    info.customerOrderNumber = seq.Substring(3, seq.Length - 3);
                if (seq.Length > 33)
                    seqOut = seq.Substring(3 + 30);
                else
                    seqOut = "";
                return true;
            }
            else if (seq.StartsWith("240"))
            {
                // Same 30-character rule as 400, stored as note. note is one of the fields that
                // makes the result count as non-empty.
                if (seq.Length > 33)
                    info.note = seq.Substring(3, 30);
                else
                    info.note = seq.Substring(3, seq.Length - 3);
                if (seq.Length > 33)
                    seqOut = seq.Substring(3 + 30);
                else
                    seqOut = "";
                return true;
            }
            else if (seq.StartsWith("91"))
            {
                // Takes up to 90 characters, while identifier 92 below allows 30. Neither field
                // counts in the emptiness test of parseGS1128.
                if (seq.Length > 2 + 90)
                    info.ai91 = seq.Substring(2, 90);
                else
                    info.ai91 = seq.Substring(2, seq.Length - 2);
                if (seq.Length > 2 + 90)
                    seqOut = seq.Substring(2 + 90);
                else
                    seqOut = "";
                return true;
            }
            else if (seq.StartsWith("92"))
            {
                if (seq.Length > 2 + 30)
                    info.ai92 = seq.Substring(2, 30);
                else
                    info.ai92 = seq.Substring(2, seq.Length - 2);
                if (seq.Length > 2 + 30)
                    seqOut = seq.Substring(2 + 30);
                else
                    seqOut = "";
                return true;
            }
            else if (seq.StartsWith("00"))
            {
                // Eighteen digits with leading zeros dropped, so the stored SSCC may be shorter
                // than 18.
                info.SSCC = seq.Substring(2, 18).TrimStart(new char[] { '0' }); 
                seqOut = seq.Substring(2 + 18);
                return true;
            }
            else if (seq.StartsWith("01"))
            {
                // Fourteen digits with leading zeros dropped, so "00012345678905" is stored as
                // "12345678905".
                info.GTIN = seq.Substring(2, 14).TrimStart(new char[] { '0' });
                seqOut = seq.Substring(2 + 14);
                return true;
            }
            else if (seq.StartsWith("02"))
            {
                // Same layout as 01, but the value goes to GTINcontained.
                info.GTINcontained = seq.Substring(2, 14).TrimStart(new char[] { '0' });
                seqOut = seq.Substring(2 + 14);
                return true;
            }
            else if (seq.StartsWith("15"))
            {
                // A day of 00 means the last day of the month. The piece is parsed with day 01 and
                // then moved to DaysInMonth, so month 02 ends on the 28th or 29th depending on the
                // year. All zeros leave bestbefore unset.
                string piece = seq.Substring(2, 6);
                if (piece == "000000")
                {
                }
                else if (piece.EndsWith("00"))
                {
                    piece = piece.Substring(0, 4) + "01";
                    var x = DateTime.ParseExact(piece, "yyMMdd", clonedInvariantCulture);
                    info.bestbefore = new DateTime(x.Year, x.Month, DateTime.DaysInMonth(x.Year, x.Month));
                }
                else
                {
                    info.bestbefore = DateTime.ParseExact(piece, "yyMMdd", clonedInvariantCulture);
                }
                seqOut = seq.Substring(2 + 6);
                return true;
            }
            else if (seq.StartsWith("11"))
            {
                // Production date with the same 00-day and all-zero rules as 15.
                string piece = seq.Substring(2, 6);
                if (piece == "000000")
                {
                }
                else if (piece.EndsWith("00"))
                {
                    piece = piece.Substring(0, 4) + "01";
                    var x = DateTime.ParseExact(piece, "yyMMdd", clonedInvariantCulture);
                    info.manufactured = new DateTime(x.Year, x.Month, DateTime.DaysInMonth(x.Year, x.Month));
                }
                else
                {
                    info.manufactured = DateTime.ParseExact(piece, "yyMMdd", clonedInvariantCulture);
                }
                seqOut = seq.Substring(2 + 6);
                return true;
            }
            else if (seq.StartsWith("17"))
            {

                string piece = seq.Substring(2, 6);
                // The raw six characters stay in expRead even when they fail to parse.
                info.expRead = piece;
                try
                {
                    if (piece == "000000")
                    {
                    }
                    else if (piece.EndsWith("00"))
                    {
                        piece = piece.Substring(0, 4) + "01";
                        var x = DateTime.ParseExact(piece, "yyMMdd", clonedInvariantCulture);
                        info.expiration = new DateTime(x.Year, x.Month, DateTime.DaysInMonth(x.Year, x.Month));
                    }
                    else
                    {
                        info.expiration = DateTime.ParseExact(piece, "yyMMdd", clonedInvariantCulture);
                    }
                    seqOut = seq.Substring(2 + 6);
                }

                catch
                {
                    // With ignoreBadExp, an invalid date such as month 13 becomes today's date and
                    // parsing continues. Otherwise the exception goes up to parseGS1128, which
                    // returns null.
                    if (ignoreBadExp)
                    {
                        seqOut = seq.Substring(2 + 6);
                        info.expiration = DateTime.Today;
                        return true;
                    }
                    else
                        throw;

                }
                return true;
            }
            else if (seq.StartsWith("310"))
            {
                // The fourth digit gives the decimal position, so "3102001250" gives 1250 / 10^2 =
                // 12.5 and consumes 10 characters. A non-digit in that position throws.
                int pos = int.Parse(seq.Substring(3, 1));
                string piece = seq.Substring(4, 6);
                info.netto = double.Parse(piece) / Math.Pow(10, pos);
                seqOut = seq.Substring(3 + 1 + 6);
                return true;
            }
            else if (seq.StartsWith("311"))
            {
                int pos = int.Parse(seq.Substring(3, 1));
                string piece = seq.Substring(4, 6);
                // Same layout as 310, stored as length.
                info.length = double.Parse(piece) / Math.Pow(10, pos);
                seqOut = seq.Substring(3 + 1 + 6);
                return true;
            }
            else if (seq.StartsWith("390"))
            {
                // The amount is parsed from every character after the decimal digit, so the price
                // has to be the last data in its segment for the parse to succeed. "39021999"
                // gives 1999 / 10^2 = 19.99, and at 16 characters or fewer the remainder is empty.
                int pos = int.Parse(seq.Substring(3, 1));
                string piece = seq.Substring(3 + 1);
                info.priceTotal = double.Parse(piece) / Math.Pow(10, pos);
                if (seq.Length > 3 + 1 + 12)
                    seqOut = seq.Substring(3 + 1 + 12);
                else
                    seqOut = "";
                return true;
            }
            else if (seq.StartsWith("392"))
            {
                int pos = int.Parse(seq.Substring(3, 1));
                string piece = seq.Substring(3 + 1);
                // Unit price, with the same layout and end-of-segment requirement as 390.
                info.priceUnit = double.Parse(piece) / Math.Pow(10, pos);
                if (seq.Length > 3 + 1 + 12)
                    seqOut = seq.Substring(3 + 1 + 12);
                else
                    seqOut = "";
                return true;
            }
            else if (seq.StartsWith("10"))
            {
                // Lot of up to 20 characters. With more than 22 characters in seq, the first 20
                // data characters are kept and the rest is left for the next call.
                if (seq.Length > 2 + 20)
                    info.batch = seq.Substring(2, 20);
                else
                    info.batch = seq.Substring(2, seq.Length - 2);
                if (seq.Length > 2 + 20)
                    seqOut = seq.Substring(2 + 20);
                else
                    seqOut = "";
                // The marker is checked after the 20-character cut, so only one lying within the
                // kept part is removed.
                if (info.batch.EndsWith("&1;"))
                    info.batch = info.batch.Substring(0, info.batch.Length - 3);

                return true;
            }
            else if (seq.StartsWith("21"))
            {
                // Serial number, with the same 20-character limit and "&1;" stripping as the lot.
                if (seq.Length > 22)
                    info.serial = seq.Substring(2, 20);
                else
                    info.serial = seq.Substring(2, seq.Length - 2);
                if (seq.Length > 22)
                    seqOut = seq.Substring(22);
                else
                    seqOut = "";
                if (info.serial.EndsWith("&1;"))
                    info.serial = info.serial.Substring(0, info.serial.Length - 3);
                return true;
            }
            else if (seq.StartsWith("30"))
            {
                // Count of up to 8 digits, so "3012" gives 12 and a longer seq leaves everything
                // after the tenth character for the next call.
                if (seq.Length > 10)
                    info.count = double.Parse(seq.Substring(2, 8));
                else
                    info.count = double.Parse(seq.Substring(2, seq.Length - 2));
                if (seq.Length > 10)
                    seqOut = seq.Substring(10);
                else
                    seqOut = "";
                return true;
            }
            else if (seq.StartsWith("37"))
            {
                // Contained count, with the same 8-digit rule as 30.
                if (seq.Length > 10)
                    info.countContained = double.Parse(seq.Substring(2, 8));
                else
                    info.countContained = double.Parse(seq.Substring(2, seq.Length - 2));
                if (seq.Length > 10)
                    seqOut = seq.Substring(10);
                else
                    seqOut = "";
                return true;
            }
            else
            {
                // Identifiers without a branch of their own are skipped, not decoded. The table
                // value is the total length of identifier plus data, so "20" with 4 consumes "20"
                // and two more digits. The first key that seq starts with decides, and a seq no
                // longer than the value is consumed entirely.
                foreach (KeyValuePair<string, int> prefix in EAN128prefixes)
                {
                    if (seq.StartsWith(prefix.Key))
                    {
                        if (seq.Length > prefix.Value)
                            seqOut = seq.Substring(prefix.Value);
                        else
                            seqOut = "";
                        return true;
                    }
                }
                // For an unknown identifier the text is returned unchanged, and false makes
                // parseGS1128 give up with null.
                seqOut = seq;
                return false;
            }
        }

        /// <summary>
        /// Fills info from one PPN segment according to its data-identifier prefix, with each value
        /// running to the end of the segment. Every branch returns true, so unknown prefixes,
        /// including the header segment, are ignored rather than rejected.
        /// </summary>
        private bool vytezPPN(string seq, Info128 info)
        {
            if (seq.StartsWith("8P"))
            {
                // Everything after 8P becomes GTIN, with no length check and no zero trimming,
                // unlike GS1 identifier 01.
                info.GTIN = seq.Substring(2);
                return true;
            }
            else if (seq.StartsWith("9N"))
            {
                info.PPN = seq.Substring(2);
                return true;
            }
            else if (seq.StartsWith("D"))
            {
                // Expiry as yyMMdd with the same 00-day rule as GS1, but without the all-zero
                // case, so "000000" becomes "000001" and fails on month 00. Any failure sets
                // today's date and still succeeds; there is no option to reject it.
                string piece = seq.Substring(1);
                info.expRead = piece;
                try
                {
                    if (piece.EndsWith("00"))
                    {
                        piece = piece.Substring(0, 4) + "01";
                        var x = DateTime.ParseExact(piece, "yyMMdd", clonedInvariantCulture);
                        info.expiration = new DateTime(x.Year, x.Month, DateTime.DaysInMonth(x.Year, x.Month));
                    }
                    else
                    {
                        info.expiration = DateTime.ParseExact(piece, "yyMMdd", clonedInvariantCulture);
                    }
                }
                catch
                {
                    info.expiration = DateTime.Today;
                    return true;
                }

                return true;
            }
            else if (seq.StartsWith("1T"))
            {
                // 1T carries the lot and S the serial, each taken to the end of the segment.
                info.batch = seq.Substring(2);

                return true;
            }
            else if (seq.StartsWith("S"))
            {
                info.serial = seq.Substring(1);

                return true;
            }
            else
                return true;
        }

        /// <summary>
        /// Decodes one '/'-separated HIBC segment into info. Unlike vytez it always consumes the
        /// whole segment, because seqOut is set to empty first, so parseHIBC's loop runs once per
        /// segment. It returns false when a date or number does not parse or the segment matches no
        /// known form. Date forms up to $$9 parse with clonedInvariantCulture; the generic $$ form
        /// and every form after it use the plain invariant culture.
        /// </summary>
        private bool vytezHIBC(string seq, out string seqOut, ref Info128 info)
        {
            seqOut = "";
            //GTIN
            //+A123BJC36L2
            if (seq.StartsWith("Q"))
            {
                // Q carries a quantity for count and countContained, but parseHIBC overwrites both
                // with 1 unless unitMeasure is 9.
                info.countContained = info.count = Tools.parseInt0(seq.Substring(1));
                return true;
            }
            // multipack
            else if (seq.StartsWith("+") && !seq.StartsWith("+$"))
            {
                // Primary data: the characters between the leading '+' and the last one form GTIN,
                // and the last character is the unit of measure. For "+A12" (check character
                // already removed), GTIN is "A1" and "2" goes through Tools.parseInt0 into
                // unitMeasure.
                info.GTIN = seq.Substring(1, seq.Length - 2);
                info.unitMeasure = Tools.parseInt0(seq.Substring(seq.Length - 1, 1));
                return true;
            }
            // check if at start there is +$, we chop and give linkchar so code indicating lineal counter can be chopped
            if (seq.StartsWith("+$")) seq = seq.TrimStart('+');

            // Šarže
            if (seq.StartsWith("$") && !seq.StartsWith("$$"))
            {
                // A segment that began "+$" has just lost its leading '+', so it is matched by the
                // $ forms from here on. A single $ starts a lot with no date.
                info.batch = seq.Substring(1);
                return true;
            }
            // 999050ANW0
            else if (seq.StartsWith("$$2"))
            {
                // Form 2: six characters in MMddyy order after "$$2", then the lot. The date is
                // taken exactly, with no month-end adjustment.
                if (!DateTime.TryParseExact(seq.Substring(3, 6), "MMddyy", clonedInvariantCulture, System.Globalization.DateTimeStyles.None, out info.expiration))
                    return false;
                info.batch = seq.Substring(3 + 6);
                return true;
            }
            // 999060ANW0
            else if (seq.StartsWith("$$3"))
            {
                // Form 3: the date is in yyMMdd order; otherwise the same as form 2.
                if (!DateTime.TryParseExact(seq.Substring(3, 6), "yyMMdd", clonedInvariantCulture, System.Globalization.DateTimeStyles.None, out info.expiration))
                    return false;
                info.batch = seq.Substring(3 + 6);
                return true;
            }
            // 9990E6171ANW0
            else if (seq.StartsWith("$$4"))
            {
                // Form 4: eight characters yyMMddHH, so the hour is kept in expiration.
                if (!DateTime.TryParseExact(seq.Substring(3, 8), "yyMMddHH", clonedInvariantCulture, System.Globalization.DateTimeStyles.None, out info.expiration))
                    return false;
                info.batch = seq.Substring(3 + 8);
                return true;
            }
            // 999115800531ANW03102
            else if (seq.StartsWith("$$5"))
            {
                // Form 5: a two-digit year and a three-digit day of the year. Parsing "yy" alone
                // gives January 1 of that year, and dni - 1 days are added, so day 032 lands on
                // February 1 and day 001 stays on January 1.
                if (!DateTime.TryParseExact(seq.Substring(3, 2), "yy", clonedInvariantCulture, System.Globalization.DateTimeStyles.None, out info.expiration))
                    return false;
                int dni = 0;
                if (!int.TryParse(seq.Substring(3 + 2, 3), out dni))
                    return false;
                info.expiration = info.expiration.AddDays(dni - 1);
                info.batch = seq.Substring(3 + 2 + 3);
                return true;
            }
            // 999126171014ANW0
            else if (seq.StartsWith("$$6"))
            {
                if (!DateTime.TryParseExact(seq.Substring(3, 2), "yy", clonedInvariantCulture, System.Globalization.DateTimeStyles.None, out info.expiration))
                    return false;
                int dni = 0;
                if (!int.TryParse(seq.Substring(3 + 2, 3), out dni))
                    return false;
                // Form 6 adds a two-digit hour after the day of the year, which is added on top of
                // the date.
                int hod = 0;
                if (!int.TryParse(seq.Substring(3 + 2 + 3, 2), out hod))
                    return false;
                info.expiration = info.expiration.AddDays(dni - 1).AddHours(hod);
                info.batch = seq.Substring(3 + 2 + 3 + 2);
                return true;
            }
            // 99917ANW0
            else if (seq.StartsWith("$$7"))
            {
                // Form 7 carries only the lot.
                info.batch = seq.Substring(3);
                return true;
            }
            // 99918581102071109540198513151YYRK02
            else if (seq.StartsWith("$$8"))
            {
                // A two-digit quantity follows $$8, and seq[5] then selects the date form. 0 or 1
                // is the first digit of an MMyy month-year, which is set to the month's last day.
                // A seq of exactly five characters has no date or lot. A selector outside 0 to 7
                // leaves date and lot unset but still succeeds.
                info.countContained = info.count = seq.Substring(3, 2).ParseAsInt(-1);
                if (seq.Length == 5)
                {
                }
                else if (Tools.isIN(seq[5], '0', '1'))
                {
                    string datumText = seq.Substring(5, 4) + "01";
                    // ParseExact throws on a bad month here, unlike the TryParseExact forms, and
                    // parseHIBC's catch turns that into null.
                    var x = DateTime.ParseExact(datumText, "MMyydd", clonedInvariantCulture);
                    info.expiration = new DateTime(x.Year, x.Month, DateTime.DaysInMonth(x.Year, x.Month));
                    info.batch = seq.Substring(5 + 4);
                }
                else if (seq[5] == '2')
                {
                    // Forms 2 to 6 here use the same layouts as the $$2 to $$6 branches, shifted
                    // to start right after the selector at index 6.
                    if (!DateTime.TryParseExact(seq.Substring(5 + 1, 6), "MMddyy", clonedInvariantCulture, System.Globalization.DateTimeStyles.None, out info.expiration))
                        return false;
                    info.batch = seq.Substring(5 + 1 + 6);
                }
                else if (seq[5] == '3')
                {
                    if (!DateTime.TryParseExact(seq.Substring(5 + 1, 6), "yyMMdd", clonedInvariantCulture, System.Globalization.DateTimeStyles.None, out info.expiration))
                        return false;
                    info.batch = seq.Substring(5 + 1 + 6);
                }
                else if (seq[5] == '4')
                {
                    if (!DateTime.TryParseExact(seq.Substring(5 + 1, 8), "yyMMddHH", clonedInvariantCulture, System.Globalization.DateTimeStyles.None, out info.expiration))
                        return false;
                    info.batch = seq.Substring(5 + 1 + 8);
                }
                else if (seq[5] == '5')
                {
                    if (!DateTime.TryParseExact(seq.Substring(5 + 1, 2), "yy", clonedInvariantCulture, System.Globalization.DateTimeStyles.None, out info.expiration))
                        return false;
                    int dni = 0;
                    if (!int.TryParse(seq.Substring(5 + 1 + 2, 3), out dni))
                        return false;
                    info.expiration = info.expiration.AddDays(dni - 1);
                    info.batch = seq.Substring(5 + 1 + 2 + 3);
                }
                else if (seq[5] == '6')
                {
                    if (!DateTime.TryParseExact(seq.Substring(5 + 1, 2), "yy", clonedInvariantCulture, System.Globalization.DateTimeStyles.None, out info.expiration))
                        return false;
                    int dni = 0;
                    if (!int.TryParse(seq.Substring(5 + 1 + 2, 3), out dni))
                        return false;
                    int hod = 0;
                    if (!int.TryParse(seq.Substring(5 + 1 + 2 + 3, 2), out hod))
                        return false;
                    info.expiration = info.expiration.AddDays(dni - 1).AddHours(hod);
                    info.batch = seq.Substring(5 + 1 + 2 + 3 + 2);
                }
                else if (seq[5] == '7')
                {
                    // Form 7: no date, and the lot starts right after the selector.
                    info.batch = seq.Substring(5 + 1);
                }
                return true;
            }
            // 999191152071109540198513151YYRK02
            else if (seq.StartsWith("$$9"))
            {
                // $$9 has the same layout as $$8 but with a five-digit quantity, so the form
                // selector sits at index 8 and the data at index 9.
                info.countContained = info.count = seq.Substring(3, 5).ParseAsInt(-1);
                if (seq.Length == 8)
                {
                }
                else if (Tools.isIN(seq[8], '0', '1'))
                {
                    string datumText = seq.Substring(8, 4) + "01";
                    var x = DateTime.ParseExact(datumText, "MMyydd", clonedInvariantCulture);
                    info.expiration = new DateTime(x.Year, x.Month, DateTime.DaysInMonth(x.Year, x.Month));
                    info.batch = seq.Substring(8 + 4);
                }
                else if (seq[8] == '2')
                {
                    if (!DateTime.TryParseExact(seq.Substring(8 + 1, 6), "MMddyy", clonedInvariantCulture, System.Globalization.DateTimeStyles.None, out info.expiration))
                        return false;
                    info.batch = seq.Substring(8 + 1 + 6);
                }
                else if (seq[8] == '3')
                {
                    if (!DateTime.TryParseExact(seq.Substring(8 + 1, 6), "yyMMdd", clonedInvariantCulture, System.Globalization.DateTimeStyles.None, out info.expiration))
                        return false;
                    info.batch = seq.Substring(8 + 1 + 6);
                }
                else if (seq[8] == '4')
                {
                    if (!DateTime.TryParseExact(seq.Substring(8 + 1, 8), "yyMMddHH", clonedInvariantCulture, System.Globalization.DateTimeStyles.None, out info.expiration))
                        return false;
                    info.batch = seq.Substring(8 + 1 + 8);
                }
                else if (seq[8] == '5')
                {
                    if (!DateTime.TryParseExact(seq.Substring(8 + 1, 2), "yy", clonedInvariantCulture, System.Globalization.DateTimeStyles.None, out info.expiration))
                        return false;
                    int dni = 0;
                    if (!int.TryParse(seq.Substring(8 + 1 + 2, 3), out dni))
                        return false;
                    info.expiration = info.expiration.AddDays(dni - 1);
                    info.batch = seq.Substring(8 + 1 + 2 + 3);
                }
                else if (seq[8] == '6')
                {
                    if (!DateTime.TryParseExact(seq.Substring(8 + 1, 2), "yy", clonedInvariantCulture, System.Globalization.DateTimeStyles.None, out info.expiration))
                        return false;
                    int dni = 0;
                    if (!int.TryParse(seq.Substring(8 + 1 + 2, 3), out dni))
                        return false;
                    int hod = 0;
                    if (!int.TryParse(seq.Substring(8 + 1 + 2 + 3, 2), out hod))
                        return false;
                    info.expiration = info.expiration.AddDays(dni - 1).AddHours(hod);
                    info.batch = seq.Substring(8 + 1 + 2 + 3 + 2);
                }
                else if (seq[8] == '7')
                {
                    info.batch = seq.Substring(8 + 1);
                }
                return true;
            }
            // +$999+150301129Q0021
            else if (seq.StartsWith("$$") && !seq.StartsWith("$$+"))
            {
                // Generic $$: an MMyy expiry moved to the month's last day, then the lot. Segments
                // starting $$+ are excluded because they carry serial forms below.
                if (!DateTime.TryParseExact(seq.Substring(2, 4), "MMyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out info.expiration))
                    return false;
                info.expiration = new DateTime(info.expiration.Year, info.expiration.Month, DateTime.DaysInMonth(info.expiration.Year, info.expiration.Month));
                info.batch = seq.Substring(2 + 4);
                return true;
            }
            // Sériové číslo
            // $+s12590Q0001
            // +$+15030112959Q0044
            else if (seq.StartsWith("$+"))
            {
                info.serial = seq.Substring(2);
                return true;
            }
            // +$+2999605806171A010001
            else if (seq.StartsWith("$$+2"))
            {
                // The $$+ forms mirror the $$ date forms but store the trailing text as serial
                // instead of batch.
                if (!DateTime.TryParseExact(seq.Substring(4, 6), "MMddyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out info.expiration))
                    return false;
                info.serial = seq.Substring(4 + 6);
                return true;
            }
            // +$+3999606806171A010001
            else if (seq.StartsWith("$$+3"))
            {
                if (!DateTime.TryParseExact(seq.Substring(4, 6), "yyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out info.expiration))
                    return false;
                info.serial = seq.Substring(4 + 6);
                return true;
            }
            // +$+49990F6171A010001
            else if (seq.StartsWith("$$+4"))
            {
                if (!DateTime.TryParseExact(seq.Substring(4, 8), "yyMMddHH", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out info.expiration))
                    return false;
                info.serial = seq.Substring(4 + 8);
                return true;
            }
            // +$+599115800531S1234Y02
            else if (seq.StartsWith("$$+5"))
            {
                if (!DateTime.TryParseExact(seq.Substring(4, 2), "yy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out info.expiration))
                    return false;
                int dni = 0;
                if (!int.TryParse(seq.Substring(4 + 2, 3), out dni))
                    return false;
                info.expiration = info.expiration.AddDays(dni - 1);
                info.serial = seq.Substring(4 + 2 + 3);
                return true;
            }
            // +$+699126171014S1234Y02
            else if (seq.StartsWith("$$+6"))
            {
                if (!DateTime.TryParseExact(seq.Substring(4, 2), "yy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out info.expiration))
                    return false;
                int dni = 0;
                if (!int.TryParse(seq.Substring(4 + 2, 3), out dni))
                    return false;
                int hod = 0;
                if (!int.TryParse(seq.Substring(4 + 2 + 3, 2), out hod))
                    return false;
                info.expiration = info.expiration.AddDays(dni - 1).AddHours(hod);
                info.serial = seq.Substring(4 + 2 + 3 + 2);
                return true;
            }
            // +$+79917S1234Y02
            else if (seq.StartsWith("$$+7"))
            {
                info.serial = seq.Substring(4);
                return true;
            }
            // +$+919120471014999999Y02
            else if (seq.StartsWith("$$+"))
            {
                // Generic $$+: an MMyy month-end expiry followed by the serial. It is tested after
                // $$+2 to $$+7, so those numbered forms are matched first.
                if (!DateTime.TryParseExact(seq.Substring(3, 4), "MMyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out info.expiration))
                    return false;
                info.expiration = new DateTime(info.expiration.Year, info.expiration.Month, DateTime.DaysInMonth(info.expiration.Year, info.expiration.Month));
                info.serial = seq.Substring(3 + 4);
                return true;
            }
            else if (seq.StartsWith("S"))
            {

                // S starts a serial that runs to the end of the segment.
                info.serial = seq.Substring(1);
                return true;
            }
            // 16DYYYYMMDD
            else if (seq.StartsWith("16D"))
            {
                // 16D and 14D use four-digit years in yyyyMMdd order; 16D fills manufactured and
                // 14D fills expiration. Any text after the eight digits is ignored.
                if (!DateTime.TryParseExact(seq.Substring(3, 8), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out info.manufactured))
                    return false;
                else
                    return true;
            }
            // 14DYYYYMMDD
            else if (seq.StartsWith("14D"))
            {
                if (!DateTime.TryParseExact(seq.Substring(3, 8), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out info.expiration))
                    return false;
                else
                    return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Validates the modulo 43 check character and strips it. For "+$" data it also strips the
        /// final link character and keeps it in hibcLinkChar. The rest is split on '/' and each
        /// segment goes to vytezHIBC. It returns null for blank input, a failed check, any segment
        /// vytezHIBC rejects, any exception, or a result with no main field set.
        /// </summary>
        public Info128 parseHIBC(string data)
        {
            if (string.IsNullOrWhiteSpace(data))
                return null;
            else if (!isHIBC(data))
            {
                return null;
            }
            else
            {
                // Drops the check character already validated by isHIBC.
                data = data.Substring(0, data.Length - 1);
                Info128 info = new Info128();

                if (data.StartsWith("+$"))
                {
                    // In a "+$" code the character before the check character is the link
                    // character. Removing it keeps it out of the lot or serial read from the last
                    // segment.
                    info.hibcLinkChar = data[data.Length - 1];
                    data = data.Substring(0, data.Length - 1);
                }
                info.typKodu = TypKodu.HIBC;
                try
                {
                    string[] segmenty = data.Split(new char[] { '/' });
                    foreach (string segment in segmenty)
                    {
                        string zbytek = segment;
                        while (zbytek.Length > 0)
                        {
                            if (!vytezHIBC(zbytek, out zbytek, ref info))
                                return null;
                        }
                    }

                    if (string.IsNullOrWhiteSpace(info.GTIN) &&
                       string.IsNullOrWhiteSpace(info.GTINcontained) &&
                       string.IsNullOrWhiteSpace(info.serial) &&
                       string.IsNullOrWhiteSpace(info.batch) &&
                       string.IsNullOrWhiteSpace(info.SSCC) &&
                       double.IsNaN(info.count) &&
                       double.IsNaN(info.countContained) &&
                       double.IsNaN(info.netto) &&
                       info.expiration == DateTime.MaxValue &&
                       info.bestbefore == DateTime.MaxValue &&
                       string.IsNullOrWhiteSpace(info.note))
                        return null;
                    // Unless unitMeasure holds 9, count and countContained are forced to 1,
                    // replacing any quantity read from a Q, $$8 or $$9 segment.
                    if (info.unitMeasure != 9)
                    {
                        info.count = info.countContained = 1;
                    }
                    return info;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Requires a leading '+' and a last character whose value equals getChecksumHIBC of the
        /// whole string, which skips that last character itself. For example, "+A12" sums 41 + 10 +
        /// 1 + 2 = 54, and 54 mod 43 = 11, which is 'B', so "+A12B" passes.
        /// </summary>
        private bool isHIBC(string data)
        {
            if (!data.StartsWith("+"))
                return false;
            if (getValueForCharHIBC(data.ToCharArray().Last()) != this.getChecksumHIBC(data))
                return false;
            return true;
        }

        /// <summary>
        /// Digits map to 0 to 9 and upper-case letters to 10 to 35, while specHIBC supplies 36 to
        /// 42. Lower-case letters and every other character give -1.
        /// </summary>
        private int getValueForCharHIBC(char znak)
        {
            int ch = znak;
            if (ch >= '0' && ch <= '9')
                return ch - '0';
            if (ch >= 'A' && ch <= 'Z')
                return ch - 'A' + 10;
            if (specHIBC.ContainsKey(ch))
                return specHIBC[ch];
            return -1;
        }

        /// <summary>
        /// Sums the values of all characters except the last and returns the sum modulo 43; blank
        /// text gives -1. An unmapped character adds -1 to the sum rather than failing the call.
        /// </summary>
        private int getChecksumHIBC(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return -1;
            else
            {
                int suma = 0;
                for (int i = 0; i < text.Length - 1; i++)
                {
                    suma += getValueForCharHIBC(text[i]);
                }
                return suma % 43;
            }
        }

    }
}
