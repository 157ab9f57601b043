/*
 * Normalises phone numbers written in national, international or formatted style into digit
 * strings that begin with a country code, driven by a per-country row of IDP, NDP and CC values.
 * CleanPhoneNumber filters characters, GetIDP_NDP_CC supplies the row for a country, and
 * ApplyNumberPlan strips a '+', an IDP or an NDP and prepends the CC. When no such rule fits,
 * ApplyNumberPlan falls back on CheckForDefaultPrefixes. PhoneNumber2Country maps leading digits
 * back to an ECountry through ordered prefix tests. The validation and comparison methods call
 * ApplyNumberPlan, except the NoCountry variants, which only inspect raw text; nothing is kept
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cynotor.Ng.Misc
{
	/// <summary>
	/// The class has no fields, so every result depends only on the arguments of that call, and the
	/// methods can be called in any order.
	/// </summary>
	public static class NumberPlan
	{
		/// <summary>
		/// Country identifiers. The positive members carry ISO-3166 numeric values, and the
		/// trailing block comment of each one lists a dial code; the negative members lie outside
		/// that range. Numeric values do not follow the names and several dial codes repeat across
		/// members, so code maps between members and dial codes only through GetIDP_NDP_CC and
		/// PhoneNumber2Country.
		/// </summary>
		public enum ECountry
		{
			#region Non-ISO-3166 coutries/types

			/// <summary>
			/// Default value of ApplyNumberPlan's BCountry parameter. Leaving it at this value
			/// skips the country lookup after normalisation; any other value turns the lookup on.
			/// </summary>
			cDefaultBCountry = -1000,
			cARMAClikecarrier = -14,
			cVpn = -13,
			cSmsSpammers = -12,
            cFraud = -10,
			cFuckers = -6,

			#endregion

			#region Countries acc. ISO-3166

			/// <summary>
			/// This is the zero value, so an uninitialised ECountry reads as cUnknown.
			/// PhoneNumber2Country returns it together with false when no prefix matches.
			/// GetIDP_NDP_CC has no case for it, which yields resNDP_CC_Unavailable and an empty
			/// CC.
			/// </summary>
			cUnknown = 0, /*	Unknown			*/

			cAfghanistan = 4, /*	Afghanistan					93					*/
			cAlandIslands = 248, /* Aland Islands							*/
			cAlbania = 8, /*	Albania						355					*/
			cAlgeria = 12, /*	Algeria						213					*/
			cAmericanSamoa = 16, /*	American Samoa						1684					*/
			cAndorra = 20, /*	Andorra						376					*/
			cAngola = 24, /*	Angola						244					*/
			cAnguilla = 660, /*	Anguilla			*	1264					*/
			cAntarctica = 10, /*	Antarctica					672					*/
			cAntiguaAndBarbuda = 28, /*	Antigua and Barbuda			*	1268					*/
			cArgentina = 32, /*	Argentina					54					*/
			cArmenia = 51, /*	Armenia						374					*/
			cAruba = 533, /*	Aruba						297					*/
			cAustralia = 36, /*	Australia						61					*/
			cAustria = 40, /*	Austria						43					*/
			cAzerbaijan = 31, /*	Azerbaijan						994					*/
			cBahamas = 44, /*	Bahamas			*	1242					*/
			cBahrain = 48, /*	Bahrain						973					*/
			cBangladesh = 50, /*	Bangladesh						880					*/
			cBarbados = 52, /*	Barbados			*	1246					*/
			cBelarus = 112, /*	Belarus						375					*/
			cBelgium = 56, /*	Belgium						32					*/
			cBelize = 84, /*	Belize						501					*/
			cBenin = 204, /*	Benin						229					*/
			cBermuda = 60, /*	Bermuda			*	1441					*/
			cBhutan = 64, /*	Bhutan						975					*/
			cBolivia = 68, /*	Bolivia						591					*/
			cBosniaAndHerzegovina = 70, /*	Bosnia and Herzegovina				387					*/
			cBotswana = 72, /*	Botswana						267					*/
			cBouvetIsland = 74, /*	Bouvet Island						672					*/
			cBrazil = 76, /*	Brazil						55					*/
			cBritishIndianOceanTerritory = 86, /*	British Indian Ocean Territory				246					*/
			cVirginIslands_British_ = 92, /*	Virgin Islands, British		*	1284					*/
			cBruneiDarussalam = 96, /*	Brunei Darussalam					673					*/
			cBulgaria = 100, /*	Bulgaria						359					*/
			cBurkinaFaso = 854, /*	Burkina Faso						226					*/
			cBurundi = 108, /*	Burundi						257					*/
			cCambodia = 116, /*	Cambodia						855					*/
			cCameroon = 120, /*	Cameroon						237					*/
			cCanada = 124, /*	Canada						1					*/
			cCapeVerde = 132, /*	Cape Verde						238					*/
			cCaymanIslands = 136, /*	Cayman Islands				*	1345					*/
			cCentralAfricanRepublic = 140, /*	Central African Republic					236					*/
			cChad = 148, /*	Chad						235					*/
			cChile = 152, /*	Chile						56					*/
			cChina = 156, /*	China						86					*/
			cChristmasIsland = 162, /*	Christmas Island						61					*/
			cCocos_Keeling_Islands = 166, /*	Cocos (Keeling) Islands						*/
			cColombia = 170, /*	Colombia						57					*/
			cComoros = 174, /*	Comoros						269					*/
			cCongo = 178, /*	Congo						242					*/
			cCookIslands = 184, /*	Cook Islands						682					*/
			cCostaRica = 188, /*	Costa Rica						506					*/
			cCoteDIvoire = 384, /*	Cote D'Ivoire						225					*/
			cCroatia = 191, /*	Croatia						385					*/
			cCuba = 192, /*	Cuba						53					*/
			cCyprus = 196, /*	Cyprus						357					*/
			cCzechRepublic = 203, /*	Czech Republic						420					*/
			cDemocraticRepublicOfCongo = 180, /*	Democratic Republic of Congo						*/
			cDenmark = 208, /*	Denmark						45					*/
			cDjibouti = 262, /*	Djibouti						253					*/
			cDominica = 212, /*	Dominica			*	1767					*/
			cDominicanRepublic = 214, /*	Dominican Republic			*	1809/1829			*/
			cEcuador = 218, /*	Ecuador						593					*/
			cEgypt = 818, /*	Egypt						20					*/
			cElSalvador = 222, /*	El Salvador						503					*/
			cEquatorialGuinea = 226, /*	Equatorial Guinea						240					*/
			cEritrea = 232, /*	Eritrea						291					*/
			cEstonia = 233, /*	Estonia						372					*/
			cEthiopia = 231, /*	Ethiopia						251					*/
			cFalklandIslands_Malvinas_ = 238, /*	Falkland Islands (Malvinas)						500					*/
			cFaroeIslands = 234, /*	Faroe Islands						298					*/
			cFiji = 242, /*	Fiji						679					*/
			cFinland = 246, /*	Finland						358					*/
			cFrance = 250, /*	France						33					*/
			cFrenchGuiana = 254, /*	French Guiana						594					*/
			cFrenchPolynesia = 258, /*	French Polynesia						689					*/
			cFrenchSouthernTerritories = 260, /*	French Southern Territories				*	689					*/
			cGabon = 266, /*	Gabon						241					*/
			cGambia = 270, /*	Gambia						220					*/
			cGeorgia = 268, /*	Georgia						995					*/
			cGermany = 276, /*	Germany						49					*/
			cGhana = 288, /*	Ghana						233					*/
			cGibraltar = 292, /*	Gibraltar						350					*/
			cGreece = 300, /*	Greece						30					*/
			cGreenland = 304, /*	Greenland						299					*/
			cGrenada = 308, /*	Grenada			*	1473					*/
			cGuadeloupe = 312, /*	Guadeloupe						590					*/
			cGuam = 316, /*	Guam			*	1671					*/
			cGuatemala = 320, /*	Guatemala						502					*/
			cGuernsey = 831, /* Guernsey				*	44					*/
			cGuinea = 324, /*	Guinea						224					*/
			cGuineaBissau = 624, /*	Guinea-Bissau						245					*/
			cGuyana = 328, /*	Guyana						592					*/
			cHaiti = 332, /*	Haiti						509					*/
			cHeardIslandAndMcdonaldIslands = 334, /*	Heard Island and McDonald Islands						672					*/
			cVaticanCityState_HolySee_ = 336, /*	Vatican City State (Holy See)						39					*/
			cHonduras = 340, /*	Honduras						504					*/
			cHongKong = 344, /*	Hong Kong						852					*/
			cHungary = 348, /*	Hungary						36					*/
			cIceland = 352, /*	Iceland						354					*/
			cIndia = 356, /*	India						91					*/
			cIndonesia = 360, /*	Indonesia						62					*/
			cIran = 364, /*	Iran		Islamic Republic of						98					*/
			cIraq = 368, /*	Iraq						964					*/
			cIreland = 372, /*	Ireland						353					*/
			cIsleOfMan = 833, /* Isle of Man			*	441624					*/
			cIsrael = 376, /*	Israel						972					*/
			cItaly = 380, /*	Italy						39					*/
			cJamaica = 388, /*	Jamaica			*	1876					*/
			cJapan = 392, /*	Japan						81					*/
			cJersey = 832, /* Jersey				*	44					*/
			cJordan = 400, /*	Jordan						962					*/
			cKazakhstan = 398, /*	Kazakhstan						7					*/
			cKenya = 404, /*	Kenya						254					*/
			cKiribati = 296, /*	Kiribati						686					*/
			cKuwait = 414, /*	Kuwait						965					*/
			cKyrgyzstan = 417, /*	Kyrgyzstan						996					*/
			cLaos = 418, /*	Laos		Lao People's Democratic Republic						856					*/
			cLatvia = 428, /*	Latvia						371					*/
			cLebanon = 422, /*	Lebanon						961					*/
			cLesotho = 426, /*	Lesotho						266					*/
			cLiberia = 430, /*	Liberia						231					*/
			cLibyanArabJamahiriya = 434, /*	Libyan Arab Jamahiriya						218					*/
			cLiechtenstein = 438, /*	Liechtenstein						423					*/
			cLithuania = 440, /*	Lithuania						370					*/
			cLuxembourg = 442, /*	Luxembourg						352					*/
			cMacao = 446, /*	Macao						853					*/
			cMacedonia = 807, /*	Macedonia		The Former Yugoslav Republic Of						389					*/
			cMadagascar = 450, /*	Madagascar						261					*/
			cMalawi = 454, /*	Malawi						265					*/
			cMalaysia = 458, /*	Malaysia						60					*/
			cMaldives = 462, /*	Maldives						960					*/
			cMali = 466, /*	Mali						223					*/
			cMalta = 470, /*	Malta						356					*/
			cMarshallIslands = 584, /*	Marshall Islands						692					*/
			cMartinique = 474, /*	Martinique						596					*/
			cMauritania = 478, /*	Mauritania						222					*/
			cMauritius = 480, /*	Mauritius						230					*/
			cMayotte = 175, /*	Mayotte						269					*/
			cMexico = 484, /*	Mexico						52					*/
			cMicronesia = 583, /*	Micronesia		Federated States Of					691					*/
			cMoldavia = 498, /*	Moldavia		Republic of						373					*/
			cMonaco = 492, /*	Monaco						377					*/
			cMongolia = 496, /*	Mongolia						976					*/
			cMontenegro = 499, /*	Montenegro						382					*/
			cMontserrat = 500, /*	Montserrat			*	1664					*/
			cMorocco = 504, /*	Morocco						212					*/
			cMozambique = 508, /*	Mozambique						258					*/
			cMyanmar = 104, /*	Myanmar						95					*/
			cNamibia = 516, /*	Namibia						264					*/
			cNauru = 520, /*	Nauru						674					*/
			cNepal = 524, /*	Nepal						977					*/
			cNetherlands = 528, /* Netherlands						31					*/
			cNetherlandsAntilles = 530, /*	Netherlands Antilles						599					*/
			cNewCaledonia = 540, /*	New Caledonia						687					*/
			cNewZealand = 554, /*	New Zealand						64					*/
			cNicaragua = 558, /*	Nicaragua						505					*/
			cNiger = 562, /*	Niger						227					*/
			cNigeria = 566, /*	Nigeria						234					*/
			cNiue = 570, /*	Niue						683					*/
			cNorfolkIsland = 574, /*	Norfolk Island						672					*/
			cNorthKorea = 408, /*	North Korea						850					*/
			cNorthernMarianaIslands = 580, /*	Northern Mariana Islands			*	1670					*/
			cNorway = 578, /*	Norway						47					*/
			cOman = 512, /*	Oman						968					*/
			cPakistan = 586, /*	Pakistan						92					*/
			cPalau = 585, /*	Palau						680					*/
			cPalestina = 275, /*	Palestinian Territory, Occupied						970					*/
			cPanama = 591, /*	Panama						507					*/
			cPapuaNewGuinea = 598, /*	Papua New Guinea						675					*/
			cParaguay = 600, /*	Paraguay						595					*/
			cPeru = 604, /*	Peru						51					*/
			cPhilippines = 608, /*	Philippines						63					*/
			cPitcairn = 612, /*	Pitcairn						64					*/
			cPoland = 616, /*	Poland						48					*/
			cPortugal = 620, /*	Portugal						351					*/
			cPuertoRico = 630, /*	Puerto Rico			*	1787/1939			*/
			cQatar = 634, /*	Qatar						974					*/
			cReunion = 638, /*	Reunion						262					*/
			cRomania = 642, /*	Romania						40					*/
			cRussianFederation = 643, /*	Russian Federation						7					*/
			cRwanda = 646, /*	Rwanda						250					*/
			cSaintBarthelemy = 652, /* Saint Barthelemy							*/
			cSaintHelena = 654, /*	Saint Helena						290					*/
			cSaintKittsAndNevis = 659, /*	Saint Kitts and Nevis			*	1869					*/
			cSaintLucia = 662, /*	Saint Lucia			*	1758					*/
			cSaintMartin_FrenchPart = 663, /*	Saint Martin (French Part)							*/
			cSaintPierreAndMiquelon = 666, /*	Saint Pierre and Miquelon						508					*/
			cSaintVincentAndTheGrenadines = 670, /*	Saint Vincent and the Grenadines			*	1784					*/
			cSamoa = 882, /*	Samoa						685					*/
			cSanMarino = 674, /*	San Marino						378					*/
			cSaoTomeAndPrincipe = 678, /*	Sao Tome and Principe						239					*/
			cSaudiArabia = 682, /*	Saudi Arabia						966					*/
			cSenegal = 686, /*	Senegal						221					*/
			cSerbia = 688, /*	Serbia						381					*/
			cSeychelles = 690, /*	Seychelles						248					*/
			cSierraLeone = 694, /*	Sierra Leone						232					*/
			cSingapore = 702, /*	Singapore						65					*/
			cSlovakia = 703, /*	Slovakia						421					*/
			cSlovenia = 705, /*	Slovenia						386					*/
			cSolomonIslands = 90, /*	Solomon Islands						677					*/
			cSomalia = 706, /*	Somalia						252					*/
			cSouthAfrica = 710, /*	South Africa						27					*/
			cSouthGeorgiaAndTheSouthSandwichIslands = 239, /*	South Georgia and the South Sandwich Islands						995					*/
			cSouthKorea = 410, /*	South Korea						82					*/
			cSpain = 724, /*	Spain						34					*/
			cSriLanka = 144, /*	Sri Lanka						94					*/
			cSudan = 736, /*	Sudan						249					*/
			cSuriname = 740, /*	Suriname						597					*/
			cSvalbardAndJanMayen = 744, /*	Svalbard and Jan Mayen						47					*/
			cSwaziland = 748, /*	Swaziland						268					*/
			cSweden = 752, /*	Sweden						46					*/
			cSwitzerland = 756, /*	Switzerland						41					*/
			cSyrianArabRepublic = 760, /*	Syrian Arab Republic						963					*/
			cTaiwan = 158, /*	Taiwan		Province of China						886					*/
			cTajikistan = 762, /*	Tajikistan						992					*/
			cTanzania = 834, /*	Tanzania		United Republic Of						255					*/
			cThailand = 764, /*	Thailand						66					*/
			cTimorLeste = 626, /*	Timor-Leste						670					*/
			cTogo = 768, /*	Togo						228					*/
			cTokelau = 772, /*	Tokelau						690					*/
			cTonga = 776, /*	Tonga						676					*/
			cTrinidadAndTobago = 780, /*	Trinidad and Tobago			*	1868					*/
			cTunisia = 788, /*	Tunisia						216					*/
			cTurkey = 792, /*	Turkey						90					*/
			cTurkmenistan = 795, /*	Turkmenistan						993					*/
			cTurksAndCaicosIslands = 796, /*	Turks and Caicos Islands			*	1649					*/
			cTuvalu = 798, /*	Tuvalu						688					*/
			cUganda = 800, /*	Uganda						256					*/
			cUkraine = 804, /*	Ukraine						380					*/
			cUnitedArabEmirates = 784, /*	United Arab Emirates						971					*/
			cUnitedKingdom = 826, /*	United Kingdom						44					*/
			cUnitedStates = 840, /*	United States			*	1					*/
			cUnitedStatesMinorOutlyingIslands = 581, /*	United States Minor Outlying Islands						*/
			cUruguay = 858, /*	Uruguay						598					*/
			cVirginIslands_US_ = 850, /*	Virgin Islands, U.S.		*	1340					*/
			cUzbekistan = 860, /*	Uzbekistan						998					*/
			cVanuatu = 548, /*	Vanuatu						678					*/
			cVenezuela = 862, /*	Venezuela						58					*/
			cVietnam = 704, /*	Viet Nam						84					*/
			cWallisAndFutuna = 876, /*	Wallis and Futuna						681					*/
			cWesternSahara = 732, /*	Western Sahara						212					*/
			cYemen = 887, /*	Yemen						967					*/
			cZambia = 894, /*	Zambia						260					*/
			cZimbabwe = 716, /*	Zimbabwe						263					*/

			#endregion
		};

		/// <summary>
		/// Tells callers which parts of the IDP/NDP/CC row GetIDP_NDP_CC filled in for a country;
		/// ApplyNumberPlan chooses its normalisation branch from this value.
		/// </summary>
		public enum EResult
		{
			resFailed,
			/// <summary>
			/// IDP, NDP and CC are all set, although NDP is empty for rows that clear it (Italy,
			/// Spain, Greece and others); ApplyNumberPlan then treats the empty NDP as matching
			/// every number.
			/// </summary>
			resComplete,
			/// <summary>
			/// CC and IDP are set. NDP is usually empty, but some rows still carry one (Latvia "8",
			/// Papua New Guinea keeps the default "0"); ApplyNumberPlan uses it only to trim a
			/// spliced-in area code.
			/// </summary>
			resNDP_Unavailable,
			/// <summary>
			/// Returned for every member without its own case. CC is then empty, while IDP stays
			/// "00" and NDP "0", so ApplyNumberPlan can strip "00" but cannot prepend any country
			/// code.
			/// </summary>
			resNDP_CC_Unavailable,
			/// <summary>
			/// Only CC is meaningful here. ApplyNumberPlan has no branch for this result, so
			/// numbers for such countries are accepted only when they start with '+'.
			/// </summary>
			resCC_Only
		}
		public static bool IsReadabilityChar(char ch)
		{
			switch(ch)
			{
				case ' ':
				case '-':
				case '\u0096':
				case '.':
				case '/':
				case '(':
				case ')':
				case '\t':
					return true;
				default:
					return false;
			}
		}
		/// <summary>
		/// Produces up to two filtered copies of PhoneNumber. Each ref argument works as a request
		/// flag: pass any non-null string to receive that output, or pass null to skip it; the
		/// incoming text itself is never read. CompletelyCleaned keeps only digits, while
		/// NumberWithReadabilityChars also keeps IsReadabilityChar characters. With
		/// LeaveInternationalPrefix set, a '+' survives when no character before it was kept.
		/// Without it, leading '+' and '0' characters are trimmed first. PhoneNumber must not be
		/// null.
		/// </summary>
		public static void CleanPhoneNumber(string PhoneNumber, bool LeaveInternationalPrefix,
											ref string CompletelyCleaned, ref string NumberWithReadabilityChars)
		{
			if(!LeaveInternationalPrefix)
			{
				// Removes every leading '+' and '0', in any mix. "+0049 30" and "0049 30" both
				// become "49 30", and a national "030 1234" becomes "30 1234". A string made only
				// of those characters becomes empty.
				PhoneNumber = PhoneNumber.TrimStart(new char[] { '+', '0' });
			}

			if(CompletelyCleaned != null)
			{
				if(CompletelyCleaned != null)
				{
					CompletelyCleaned = PhoneNumber;
					// pos is the index of the next unchecked character in the shrinking copy. It
					// advances only past kept characters, because after Remove the following
					// character slides into the same index. The foreach keeps walking the string
					// it started with, since reassigning CompletelyCleaned does not alter that
					// instance.
					int pos = 0;
					foreach(char ch in CompletelyCleaned)
					{
						// The '+' test uses pos rather than the loop position, so a '+' is kept
						// whenever nothing before it was kept: "(+49) 30" gives "+4930", while
						// "4+9" drops the '+' and gives "49". With LeaveInternationalPrefix true,
						// "+49 (30) 12-34" becomes "+49301234".
						if((pos == 0 && LeaveInternationalPrefix && ch == '+') ||
						   char.IsDigit(ch))
						{
							pos++;
							continue;
						}
						CompletelyCleaned = CompletelyCleaned.Remove(pos, 1);
					}
				}
			}

			if(NumberWithReadabilityChars != null)
			{
				// Same walk as above, except that readability characters are kept as well. "+49
				// (30) 12-34 ext. 5" becomes "+49 (30) 12-34 . 5": the letters go, but the space
				// and period around them stay.
				NumberWithReadabilityChars = PhoneNumber;
				int pos = 0;
				foreach(char ch in NumberWithReadabilityChars)
				{
					if ((pos == 0 && LeaveInternationalPrefix && ch == '+') ||
						char.IsDigit(ch) ||
						IsReadabilityChar(ch))
					{
						pos++;
						continue;
					}
					NumberWithReadabilityChars = NumberWithReadabilityChars.Remove(pos, 1);
				}
			}
		}
		/// <summary>
		/// Tries to rewrite PhoneNumber so that it begins with a country code and carries no '+',
		/// and returns true when some rule accepted the number. Some fallback rules accept digits
		/// unchanged (see CheckForDefaultPrefixes). On false, PhoneNumber is left exactly as it was
		/// passed in. AllowedReadabilityChars decides whether formatting survives in the result.
		/// AreaCode, when given, is spliced in front of numbers that carry neither IDP nor NDP. A
		/// non-default BCountry triggers a PhoneNumber2Country lookup of the result. PhoneNumber
		/// must not be null.
		/// </summary>
		public static bool ApplyNumberPlan(
			ref string			PhoneNumber,
							ECountry		ACountry,
			           bool			AllowedReadabilityChars,
					   ECountry		BCountry = ECountry.cDefaultBCountry,
					   string			AreaCode = null)
		{
			// Cleaned is the working copy. It is passed as the output slot that should be filled,
			// which works because it is non-null. ReadabilityFree is null, so it requests nothing.
			string Cleaned = PhoneNumber;
			bool CountryCodePresent = false;
			string ReadabilityFree = null;

			// With AllowedReadabilityChars, the readable variant lands in Cleaned, so the prefix
			// tests below also see the formatting: for Germany, "0 30 1234" still starts with NDP
			// "0" and becomes "49 30 1234". Without it, Cleaned holds digits plus an optional
			// leading '+'.
			if (AllowedReadabilityChars)
				CleanPhoneNumber(Cleaned, true, ref ReadabilityFree, ref Cleaned);
			else
				CleanPhoneNumber(Cleaned, true, ref Cleaned, ref ReadabilityFree);

			/* Fix common things... */
			if(Cleaned.StartsWith("+0"))
			{
				// starting with +0 is actually invalid.
				// Example: +0037406611020 must be cleaned to 37406611020 for proper processing
				if(Cleaned.Length >= 5)
				{
					// Only "+00" followed by something other than '0' is taken as an IDP typed
					// after the '+'. "+0049301234" loses its first three characters and continues
					// as "49301234". Other "+0" forms, such as "+030", "+0000…", a space at index
					// 2, or anything shorter than five characters, leave CountryCodePresent false,
					// and the method returns false.
					if (Cleaned[2] == '0' && Cleaned[3] != '0')
					{
						Cleaned = Cleaned.Remove(0, 3);
						CountryCodePresent = true;
					}
				}
			}
			else if (Cleaned.StartsWith("+"))
			{
				// A '+' followed by at least two more characters is taken as already
				// international. The '+' is dropped and the rest is kept unchecked, without
				// verifying that a known country code follows. "+4" is too short and yields false.
				if (Cleaned.Length >= 3)
				{
					Cleaned = Cleaned.Remove(0, 1);
					CountryCodePresent = true;
				}
			}
			else
			{
				/*
				 * Here we check for some country codes,
				 * that need special attention by some reason.
				 */
				switch(ACountry)
				{
					// Each case looks for the country's own CC at the start of an unprefixed
					// number. A hit keeps the digits unchanged and skips the table lookup below;
					// for Spain, "34911223344" is accepted as it is. A national number that
					// happens to begin with the same digits is accepted the same way. Greece is
					// tested with only the two digits "30".
					case ECountry.cCyprus:
						if (Cleaned.StartsWith("357"))
						{
							CountryCodePresent = true;
						}
						break;
                    case ECountry.cCzechRepublic:
                        if (Cleaned.StartsWith("420"))
                        {
                            CountryCodePresent = true;
                        }
                        break;
					case ECountry.cDemocraticRepublicOfCongo:
						if (Cleaned.StartsWith("243"))
						{
							CountryCodePresent = true;
						}
						break;
					case ECountry.cEstonia:
						if (Cleaned.StartsWith("372"))
						{
							CountryCodePresent = true;
						}
						break;
					case ECountry.cGreece:
						if (Cleaned.StartsWith("30"))
						{
							CountryCodePresent = true;
						}
						break;
					case ECountry.cNorfolkIsland:
						if (Cleaned.StartsWith("672"))
						{
							CountryCodePresent = true;
						}
						break;
					case ECountry.cPortugal:
						if (Cleaned.StartsWith("351"))
						{
							CountryCodePresent = true;
						}
						break;
					case ECountry.cSpain:
						if (Cleaned.StartsWith("34"))
						{
							CountryCodePresent = true;
						}
						break;

					/*	Check for specisl number plans that are impossible to figure out	*
					 *	in an automatic way.												*/
					case ECountry.cLiechtenstein:
						/*	+423 can allways be omitted (doesn't exist in Liechtensteins number plan)	*/
					case ECountry.cGuatemala:
						/*	+502 numbers seems to follow the scheme 5xxxxxxx (doesn't exist on				*
						 *	Guatemalas number plan)															*/
					case ECountry.cHongKong:
						/*	+852 most people seem to omit this number for local operations	*/
					case ECountry.cLuxembourg:
					case ECountry.cNiue:
					case ECountry.cBouvetIsland:
					case ECountry.cNorway:
					case ECountry.cSingapore:
					case ECountry.cUnitedArabEmirates:
						break;
				}

				// Runs when neither a '+' form nor a country-specific CC test settled the number;
				// the table row for ACountry chooses the branch.
				if(!CountryCodePresent)
				{
					// These initial values only satisfy the ref parameters; GetIDP_NDP_CC resets
					// and refills all three.
					string IDP = string.Empty;
					string NDP = string.Empty;
					string CC = string.Empty;
					switch(GetIDP_NDP_CC(ACountry, ref IDP, ref NDP, ref CC))
					{
						case EResult.resFailed:
							break;
						case EResult.resComplete:
							// An IDP at the start means the number was written for dialling
							// abroad, so only the IDP is removed and the remainder is expected to
							// begin with the foreign CC. The remainder must still be longer than
							// ACountry's own CC. Germany: "0033123456789" becomes "33123456789".
							// When the remainder is too short the result is false, and the
							// stripped copy is never written back.
							if(Cleaned.StartsWith(IDP))
							{
								Cleaned = Cleaned.Remove(0, IDP.Length);
								if(Cleaned.Length >= (CC.Length + 1))
								{
									CountryCodePresent = true;
								}
							}
							else
							{
								// Italy is excluded because its row has an empty NDP and its
								// national numbers keep their leading zero: "0612345678" becomes
								// "390612345678". For other countries with an empty NDP, a single
								// leading zero followed by a non-zero character is still treated
								// as an NDP. Spain: "0911223344" becomes "34911223344".
								if(ACountry != ECountry.cItaly)
								{
									if(NDP == string.Empty)
									{
										if(Cleaned.Length >= 2)
										{
								            if (Cleaned[0] == '0' && Cleaned[1] != '0')
								            {
											    NDP = "0";
								            }
										}
									}
								}
								// StartsWith with an empty NDP is true for every string, so
								// countries whose NDP is still empty always take this branch and
								// get the CC prepended. Germany: "030123456" loses NDP "0" and
								// becomes "4930123456". Hungary: "0612345678" loses "06" and
								// becomes "3612345678". A number made only of the NDP leaves an
								// empty string, and the method returns false.
								if(Cleaned.StartsWith(NDP))
								{
									Cleaned = Cleaned.Remove(0, NDP.Length);
									if(Cleaned.Length != 0)
									{
										Cleaned = Cleaned.Insert(0, CC);
										CountryCodePresent = true;
									}
								} else if( (AreaCode != null) && (AreaCode != String.Empty) )
								{
									if(Cleaned.Length != 0)
									{
										Cleaned = Cleaned.Insert(0, AreaCode);
										if(Cleaned.StartsWith(NDP))
										{
											Cleaned = Cleaned.Remove(0, NDP.Length);
										}
										Cleaned = Cleaned.Insert(0, CC);
										CountryCodePresent = true;
									}
								} else
								{
									// No IDP, NDP or area code applies; CheckForDefaultPrefixes
									// only decides whether the digits look like they already carry
									// a country code, and a single leading zero is then replaced by CC.
									CountryCodePresent = CheckForDefaultPrefixes(Cleaned, CC);
									// CheckForDefaultPrefixes returns true only for strings of two
									// or more characters, so Cleaned[1] is in range here. A single
									// leading zero can only get this far when NDP is not "0": for
									// Russia (NDP "8", CC "7"), "0495123456" becomes "7495123456".
									// Other accepted digits stay unchanged. A US "2025550100"
									// returns true as "2025550100", and so does a US "0049301234",
									// because it begins with two zeros.
									if(CountryCodePresent && Cleaned[0] == '0' && Cleaned[1] != '0')
										Cleaned = Cleaned.Remove(0, 1).Insert(0, CC);
								}
							}
							break;
						case EResult.resNDP_Unavailable:
							// Same IDP handling as for resComplete. Denmark: "004930123456"
							// becomes "4930123456".
							if(Cleaned.StartsWith(IDP))
							{
								Cleaned = Cleaned.Remove(0, IDP.Length);
								if(Cleaned.Length >= (CC.Length + 1))
								{
									CountryCodePresent = true;
								}
							}
							else if( (AreaCode != null) && (AreaCode != String.Empty) )
							{
								// Without an IDP, the NDP is never stripped from the number
								// itself. An area code, when given, is prepended, and NDP is
								// removed from its front only if present; an empty NDP matches and
								// removes nothing. Benin with AreaCode "21" turns "301234" into
								// "22921301234".
								if(Cleaned.Length != 0)
								{
									Cleaned = Cleaned.Insert(0, AreaCode);
									if(Cleaned.StartsWith(NDP))
									{
										Cleaned = Cleaned.Remove(0, NDP.Length);
									}
									Cleaned = Cleaned.Insert(0, CC);
									CountryCodePresent = true;
								}
							} else
							{
								// With no area code, the digits go through CheckForDefaultPrefixes
								// as in the branch above. Denmark: "33123456" is accepted
								// unchanged, while "033123456" has its single zero replaced by CC
								// and becomes "4533123456".
								CountryCodePresent = CheckForDefaultPrefixes(Cleaned, CC);
								if(CountryCodePresent && Cleaned[0] == '0' && Cleaned[1] != '0')
									Cleaned = Cleaned.Remove(0, 1).Insert(0, CC);
							}
							break;
						case EResult.resNDP_CC_Unavailable:
							// Members without a table row only know the default IDP "00" and have
							// no CC. "0049301234" therefore becomes "49301234". Any other input is
							// at most accepted unchanged: "49301234" passes, while "030123" is
							// rejected, because CheckForDefaultPrefixes receives no CC.
							if(Cleaned.StartsWith(IDP))
							{
								Cleaned = Cleaned.Remove(0, IDP.Length);
								if(Cleaned.Length >= 2)
								{
									CountryCodePresent = true;
								}
							}
							else
							{
								CountryCodePresent = CheckForDefaultPrefixes(Cleaned);
							}
							break;
					}
				}
			}

			if(CountryCodePresent)
			{
				// When the caller passes a real BCountry, a digits-only copy of the result is
				// built, with its leading '+' and '0' characters trimmed, and matched with
				// PhoneNumber2Country. ReadabilityFree is still null here, so CleanPhoneNumber
				// fills only fcc.
				if (BCountry != ECountry.cDefaultBCountry)
				{
					/* Get country code */
					string fcc = Cleaned;
					CleanPhoneNumber(Cleaned, false, ref fcc, ref ReadabilityFree);
					PhoneNumber2Country(fcc, out BCountry);
				}
			}
			if(CountryCodePresent)
			{
				// PhoneNumber is replaced only on success, so a caller that gets false back still
				// holds its original text, formatting included.
				PhoneNumber = Cleaned;
			}
			return CountryCodePresent;
		}

		/// <summary>
		/// Maps an international digit string, with the country code first and no '+', to a country
		/// by testing prefixes one after another and returning at the first match. Order carries
		/// the meaning: special subranges come first, then North American four-digit area codes,
		/// then three-digit, two-digit and finally one-digit codes. Where two tests share a prefix,
		/// the earlier one decides. A '+' or any leading formatting character matches nothing and
		/// gives cUnknown. A null argument throws.
		/// </summary>
		public static bool PhoneNumber2Country(string PhoneNumber, out ECountry Country)
		{
			// Empty input has no prefix to test, so it reports cUnknown with false, just like an
			// unmatched number at the end.
			if (PhoneNumber.Length == 0)
			{
				Country = ECountry.cUnknown;
				return false;
			}

			// Subranges inside shared codes must come before those codes. "6189162…" is claimed
			// for Cocos (Keeling) Islands here, before the later "61" test can give Australia.
			// "441624…" goes to Isle of Man before "44" can give United Kingdom.
			if (PhoneNumber.StartsWith("6189162"))
			{
				Country = ECountry.cCocos_Keeling_Islands;
				return true;
			}
			if (PhoneNumber.StartsWith("441624"))
			{
				Country = ECountry.cIsleOfMan;
				return true;
			}
			if (PhoneNumber.StartsWith("619162"))
			{
				Country = ECountry.cCocos_Keeling_Islands;
				return true;
			}
			if (PhoneNumber.StartsWith("616724"))
			{
				Country = ECountry.cChristmasIsland;
				return true;
			}
			if (PhoneNumber.StartsWith("619164"))
			{
				Country = ECountry.cChristmasIsland;
				return true;
			}
			// North American numbers share the leading "1", so the country is told apart by the
			// following three-digit area code. These first tests pick out the areas whose enum
			// comments list a four-digit dial code; for example, "18765550100" is reported as
			// Jamaica.
			if (PhoneNumber.StartsWith("1264"))
			{
				Country = ECountry.cAnguilla;
				return true;
			}
			if (PhoneNumber.StartsWith("1268"))
			{
				Country = ECountry.cAntiguaAndBarbuda;
				return true;
			}
			if (PhoneNumber.StartsWith("1242"))
			{
				Country = ECountry.cBahamas;
				return true;
			}
			if (PhoneNumber.StartsWith("1246"))
			{
				Country = ECountry.cBarbados;
				return true;
			}
			if (PhoneNumber.StartsWith("1441"))
			{
				Country = ECountry.cBermuda;
				return true;
			}
			if (PhoneNumber.StartsWith("1284"))
			{
				Country = ECountry.cVirginIslands_British_;
				return true;
			}
			if (PhoneNumber.StartsWith("1767"))
			{
				Country = ECountry.cDominica;
				return true;
			}
			if (PhoneNumber.StartsWith("1809"))
			{
				Country = ECountry.cDominicanRepublic;
				return true;
			}
			if (PhoneNumber.StartsWith("1829"))
			{
				Country = ECountry.cDominicanRepublic;
				return true;
			}
			if (PhoneNumber.StartsWith("1473"))
			{
				Country = ECountry.cGrenada;
				return true;
			}
			if (PhoneNumber.StartsWith("1671"))
			{
				Country = ECountry.cGuam;
				return true;
			}
			if (PhoneNumber.StartsWith("1876"))
			{
				Country = ECountry.cJamaica;
				return true;
			}
			if (PhoneNumber.StartsWith("1664"))
			{
				Country = ECountry.cMontserrat;
				return true;
			}
			if (PhoneNumber.StartsWith("1670"))
			{
				Country = ECountry.cNorthernMarianaIslands;
				return true;
			}
			if (PhoneNumber.StartsWith("1869"))
			{
				Country = ECountry.cSaintKittsAndNevis;
				return true;
			}
			if (PhoneNumber.StartsWith("1758"))
			{
				Country = ECountry.cSaintLucia;
				return true;
			}
			if (PhoneNumber.StartsWith("1784"))
			{
				Country = ECountry.cSaintVincentAndTheGrenadines;
				return true;
			}
			if (PhoneNumber.StartsWith("1868"))
			{
				Country = ECountry.cTrinidadAndTobago;
				return true;
			}
			if (PhoneNumber.StartsWith("1649"))
			{
				Country = ECountry.cTurksAndCaicosIslands;
				return true;
			}
			if (PhoneNumber.StartsWith("1340"))
			{
				Country = ECountry.cVirginIslands_US_;
				return true;
			}
			if (PhoneNumber.StartsWith("1787"))
			{
				Country = ECountry.cPuertoRico;
				return true;
			}
			if (PhoneNumber.StartsWith("1939"))
			{
				Country = ECountry.cPuertoRico;
				return true;
			}
			if (PhoneNumber.StartsWith("1345"))
			{
				Country = ECountry.cCaymanIslands;
				return true;
			}
			if (PhoneNumber.StartsWith("1684"))
			{
				Country = ECountry.cAmericanSamoa;
				return true;
			}
			// From here the area codes run in numeric order, and each maps to United States or
			// Canada. "14165550100" yields Canada through the "1416" test.
			if (PhoneNumber.StartsWith("1201"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1202"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1203"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			// Canadian area codes sit at their numeric positions inside the run, so a new Canadian
			// code has to be inserted before any shorter prefix that would otherwise capture it.
			if (PhoneNumber.StartsWith("1204"))
			{
				Country = ECountry.cCanada;
				return true;
			}
			if (PhoneNumber.StartsWith("1205"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1206"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1207"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1208"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1209"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			// A three-digit test covers ten area codes at once: "121" takes every number from
			// "1210" to "1219" for the United States.
			if (PhoneNumber.StartsWith("121"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1220"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1221"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1223"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1224"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1225"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1226"))
			{
				Country = ECountry.cCanada;
				return true;
			}
			if (PhoneNumber.StartsWith("1227"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1228"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1229"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("123"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1241"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1242"))
			{
				Country = ECountry.cBahamas;
				return true;
			}
			if (PhoneNumber.StartsWith("1243"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1244"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1245"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1246"))
			{
				Country = ECountry.cBarbados;
				return true;
			}
			if (PhoneNumber.StartsWith("1247"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1248"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1249"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1250"))
			{
				Country = ECountry.cCanada;
				return true;
			}
			if (PhoneNumber.StartsWith("1251"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1252"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1253"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1254"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1255"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1256"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1257"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1258"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1259"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1260"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1261"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1262"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1263"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1264"))
			{
				Country = ECountry.cAnguilla;
				return true;
			}
			if (PhoneNumber.StartsWith("1265"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1266"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1267"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1268"))
			{
				Country = ECountry.cAntiguaAndBarbuda;
				return true;
			}
			if (PhoneNumber.StartsWith("1269"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("127"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1280"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1281"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1282"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1283"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1284"))
			{
				Country = ECountry.cVirginIslands_British_;
				return true;
			}
			if (PhoneNumber.StartsWith("1285"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1286"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1287"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1288"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1289"))
			{
				Country = ECountry.cCanada;
				return true;
			}
			if (PhoneNumber.StartsWith("1300"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1301"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1302"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1303"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1304"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1305"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1306"))
			{
				Country = ECountry.cCanada;
				return true;
			}
			if (PhoneNumber.StartsWith("1307"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1308"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1309"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			// The same block rule applies here: "131", "132" and "133" each cover ten area codes.
			// Any four-digit test for a different country must stay above them to be reached.
			if (PhoneNumber.StartsWith("131"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("132"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("133"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1340"))
			{
				Country = ECountry.cVirginIslands_US_;
				return true;
			}
			if (PhoneNumber.StartsWith("1341"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1343"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1345"))
			{
				Country = ECountry.cCaymanIslands;
				return true;
			}
			if (PhoneNumber.StartsWith("1347"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1348"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("135"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("136"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("138"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1401"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1402"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1403"))
			{
				Country = ECountry.cCanada;
				return true;
			}
			if (PhoneNumber.StartsWith("1404"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1405"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1406"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1407"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1408"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1409"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1410"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1411"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1412"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1413"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1414"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1415"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1416"))
			{
				Country = ECountry.cCanada;
				return true;
			}
			if (PhoneNumber.StartsWith("1417"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1418"))
			{
				Country = ECountry.cCanada;
				return true;
			}
			if (PhoneNumber.StartsWith("1419"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("142"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1430"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1431"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1432"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1433"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1434"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1435"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1436"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1437"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1438"))
			{
				Country = ECountry.cCanada;
				return true;
			}
			if (PhoneNumber.StartsWith("1439"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1440"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1441"))
			{
				Country = ECountry.cBermuda;
				return true;
			}
			if (PhoneNumber.StartsWith("1442"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1443"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1445"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1446"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1447"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1448"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1449"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1450"))
			{
				Country = ECountry.cCanada;
				return true;
			}
			if (PhoneNumber.StartsWith("1456"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1458"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1459"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("146"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1473"))
			{
				Country = ECountry.cGrenada;
				return true;
			}
			if (PhoneNumber.StartsWith("1474"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1475"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1478"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1479"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("148"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1500"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1501"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1502"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1503"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1504"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1505"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1506"))
			{
				Country = ECountry.cCanada;
				return true;
			}
			if (PhoneNumber.StartsWith("1507"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1508"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1509"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1510"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1511"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1512"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1513"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1514"))
			{
				Country = ECountry.cCanada;
				return true;
			}
			if (PhoneNumber.StartsWith("1515"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1516"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1517"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1518"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1519"))
			{
				Country = ECountry.cCanada;
				return true;
			}
			if (PhoneNumber.StartsWith("152"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("153"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1540"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1541"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1542"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1544"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1545"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("1547"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("155"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("156"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("157"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			if (PhoneNumber.StartsWith("158"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			// Three-digit country codes follow, in no numeric order. None of them begins with a
			// two-digit code tested further down, so for a given number at most one length of code
			// can match in these two blocks. "35512345678" is reported as Albania.
			if (PhoneNumber.StartsWith("379"))
			{
				Country = ECountry.cVaticanCityState_HolySee_;
				return true;
			}
			if (PhoneNumber.StartsWith("355"))
			{
				Country = ECountry.cAlbania;
				return true;
			}
			if (PhoneNumber.StartsWith("213"))
			{
				Country = ECountry.cAlgeria;
				return true;
			}
			if (PhoneNumber.StartsWith("376"))
			{
				Country = ECountry.cAndorra;
				return true;
			}
			if (PhoneNumber.StartsWith("244"))
			{
				Country = ECountry.cAngola;
				return true;
			}
			// "672" is reported as Antarctica; GetIDP_NDP_CC uses the same CC for Norfolk Island
			// and for Heard Island and McDonald Islands.
			if (PhoneNumber.StartsWith("672"))
			{
				Country = ECountry.cAntarctica;
				return true;
			}
			if (PhoneNumber.StartsWith("374"))
			{
				Country = ECountry.cArmenia;
				return true;
			}
			if (PhoneNumber.StartsWith("297"))
			{
				Country = ECountry.cAruba;
				return true;
			}
			if (PhoneNumber.StartsWith("994"))
			{
				Country = ECountry.cAzerbaijan;
				return true;
			}
			if (PhoneNumber.StartsWith("973"))
			{
				Country = ECountry.cBahrain;
				return true;
			}
			if (PhoneNumber.StartsWith("880"))
			{
				Country = ECountry.cBangladesh;
				return true;
			}
			if (PhoneNumber.StartsWith("375"))
			{
				Country = ECountry.cBelarus;
				return true;
			}
			if (PhoneNumber.StartsWith("501"))
			{
				Country = ECountry.cBelize;
				return true;
			}
			if (PhoneNumber.StartsWith("229"))
			{
				Country = ECountry.cBenin;
				return true;
			}
			if (PhoneNumber.StartsWith("975"))
			{
				Country = ECountry.cBhutan;
				return true;
			}
			if (PhoneNumber.StartsWith("591"))
			{
				Country = ECountry.cBolivia;
				return true;
			}
			if (PhoneNumber.StartsWith("387"))
			{
				Country = ECountry.cBosniaAndHerzegovina;
				return true;
			}
			if (PhoneNumber.StartsWith("267"))
			{
				Country = ECountry.cBotswana;
				return true;
			}
			if (PhoneNumber.StartsWith("246"))
			{
				Country = ECountry.cBritishIndianOceanTerritory;
				return true;
			}
			if (PhoneNumber.StartsWith("673"))
			{
				Country = ECountry.cBruneiDarussalam;
				return true;
			}
			if (PhoneNumber.StartsWith("359"))
			{
				Country = ECountry.cBulgaria;
				return true;
			}
			if (PhoneNumber.StartsWith("226"))
			{
				Country = ECountry.cBurkinaFaso;
				return true;
			}
			if (PhoneNumber.StartsWith("257"))
			{
				Country = ECountry.cBurundi;
				return true;
			}
			if (PhoneNumber.StartsWith("855"))
			{
				Country = ECountry.cCambodia;
				return true;
			}
			if (PhoneNumber.StartsWith("237"))
			{
				Country = ECountry.cCameroon;
				return true;
			}
			if (PhoneNumber.StartsWith("238"))
			{
				Country = ECountry.cCapeVerde;
				return true;
			}
			if (PhoneNumber.StartsWith("236"))
			{
				Country = ECountry.cCentralAfricanRepublic;
				return true;
			}
			if (PhoneNumber.StartsWith("235"))
			{
				Country = ECountry.cChad;
				return true;
			}
			if (PhoneNumber.StartsWith("269"))
			{
				Country = ECountry.cComoros;
				return true;
			}
			if (PhoneNumber.StartsWith("242"))
			{
				Country = ECountry.cCongo;
				return true;
			}
			if (PhoneNumber.StartsWith("682"))
			{
				Country = ECountry.cCookIslands;
				return true;
			}
			if (PhoneNumber.StartsWith("506"))
			{
				Country = ECountry.cCostaRica;
				return true;
			}
			if (PhoneNumber.StartsWith("225"))
			{
				Country = ECountry.cCoteDIvoire;
				return true;
			}
			if (PhoneNumber.StartsWith("385"))
			{
				Country = ECountry.cCroatia;
				return true;
			}
			if (PhoneNumber.StartsWith("357"))
			{
				Country = ECountry.cCyprus;
				return true;
			}
            if (PhoneNumber.StartsWith("420"))
            {
                Country = ECountry.cCzechRepublic;
                return true;
            }
			if (PhoneNumber.StartsWith("243"))
			{
				Country = ECountry.cDemocraticRepublicOfCongo;
				return true;
			}
			if (PhoneNumber.StartsWith("253"))
			{
				Country = ECountry.cDjibouti;
				return true;
			}
			if (PhoneNumber.StartsWith("593"))
			{
				Country = ECountry.cEcuador;
				return true;
			}
			if (PhoneNumber.StartsWith("503"))
			{
				Country = ECountry.cElSalvador;
				return true;
			}
			if (PhoneNumber.StartsWith("240"))
			{
				Country = ECountry.cEquatorialGuinea;
				return true;
			}
			if (PhoneNumber.StartsWith("291"))
			{
				Country = ECountry.cEritrea;
				return true;
			}
			if (PhoneNumber.StartsWith("372"))
			{
				Country = ECountry.cEstonia;
				return true;
			}
			if (PhoneNumber.StartsWith("251"))
			{
				Country = ECountry.cEthiopia;
				return true;
			}
			if (PhoneNumber.StartsWith("500"))
			{
				Country = ECountry.cFalklandIslands_Malvinas_;
				return true;
			}
			if (PhoneNumber.StartsWith("298"))
			{
				Country = ECountry.cFaroeIslands;
				return true;
			}
			if (PhoneNumber.StartsWith("679"))
			{
				Country = ECountry.cFiji;
				return true;
			}
			if (PhoneNumber.StartsWith("358"))
			{
				Country = ECountry.cFinland;
				return true;
			}
			if (PhoneNumber.StartsWith("594"))
			{
				Country = ECountry.cFrenchGuiana;
				return true;
			}
			if (PhoneNumber.StartsWith("689"))
			{
				Country = ECountry.cFrenchPolynesia;
				return true;
			}
			if (PhoneNumber.StartsWith("241"))
			{
				Country = ECountry.cGabon;
				return true;
			}
			if (PhoneNumber.StartsWith("220"))
			{
				Country = ECountry.cGambia;
				return true;
			}
			if (PhoneNumber.StartsWith("995"))
			{
				Country = ECountry.cGeorgia;
				return true;
			}
			if (PhoneNumber.StartsWith("233"))
			{
				Country = ECountry.cGhana;
				return true;
			}
			if (PhoneNumber.StartsWith("350"))
			{
				Country = ECountry.cGibraltar;
				return true;
			}
			if (PhoneNumber.StartsWith("299"))
			{
				Country = ECountry.cGreenland;
				return true;
			}
			if (PhoneNumber.StartsWith("590"))
			{
				Country = ECountry.cGuadeloupe;
				return true;
			}
			if (PhoneNumber.StartsWith("502"))
			{
				Country = ECountry.cGuatemala;
				return true;
			}
			if (PhoneNumber.StartsWith("224"))
			{
				Country = ECountry.cGuinea;
				return true;
			}
			if (PhoneNumber.StartsWith("245"))
			{
				Country = ECountry.cGuineaBissau;
				return true;
			}
			if (PhoneNumber.StartsWith("592"))
			{
				Country = ECountry.cGuyana;
				return true;
			}
			if (PhoneNumber.StartsWith("509"))
			{
				Country = ECountry.cHaiti;
				return true;
			}
			if (PhoneNumber.StartsWith("504"))
			{
				Country = ECountry.cHonduras;
				return true;
			}
			if (PhoneNumber.StartsWith("852"))
			{
				Country = ECountry.cHongKong;
				return true;
			}
			if (PhoneNumber.StartsWith("354"))
			{
				Country = ECountry.cIceland;
				return true;
			}
			if (PhoneNumber.StartsWith("964"))
			{
				Country = ECountry.cIraq;
				return true;
			}
			if (PhoneNumber.StartsWith("353"))
			{
				Country = ECountry.cIreland;
				return true;
			}
			if (PhoneNumber.StartsWith("972"))
			{
				Country = ECountry.cIsrael;
				return true;
			}
			if (PhoneNumber.StartsWith("962"))
			{
				Country = ECountry.cJordan;
				return true;
			}
			if (PhoneNumber.StartsWith("254"))
			{
				Country = ECountry.cKenya;
				return true;
			}
			if (PhoneNumber.StartsWith("686"))
			{
				Country = ECountry.cKiribati;
				return true;
			}
			if (PhoneNumber.StartsWith("965"))
			{
				Country = ECountry.cKuwait;
				return true;
			}
			if (PhoneNumber.StartsWith("996"))
			{
				Country = ECountry.cKyrgyzstan;
				return true;
			}
			if (PhoneNumber.StartsWith("856"))
			{
				Country = ECountry.cLaos;
				return true;
			}
			if (PhoneNumber.StartsWith("371"))
			{
				Country = ECountry.cLatvia;
				return true;
			}
			if (PhoneNumber.StartsWith("961"))
			{
				Country = ECountry.cLebanon;
				return true;
			}
			if (PhoneNumber.StartsWith("266"))
			{
				Country = ECountry.cLesotho;
				return true;
			}
			if (PhoneNumber.StartsWith("231"))
			{
				Country = ECountry.cLiberia;
				return true;
			}
			if (PhoneNumber.StartsWith("218"))
			{
				Country = ECountry.cLibyanArabJamahiriya;
				return true;
			}
			if (PhoneNumber.StartsWith("423"))
			{
				Country = ECountry.cLiechtenstein;
				return true;
			}
			if (PhoneNumber.StartsWith("370"))
			{
				Country = ECountry.cLithuania;
				return true;
			}
			if (PhoneNumber.StartsWith("352"))
			{
				Country = ECountry.cLuxembourg;
				return true;
			}
			if (PhoneNumber.StartsWith("853"))
			{
				Country = ECountry.cMacao;
				return true;
			}
			if (PhoneNumber.StartsWith("389"))
			{
				Country = ECountry.cMacedonia;
				return true;
			}
			if (PhoneNumber.StartsWith("261"))
			{
				Country = ECountry.cMadagascar;
				return true;
			}
			if (PhoneNumber.StartsWith("265"))
			{
				Country = ECountry.cMalawi;
				return true;
			}
			if (PhoneNumber.StartsWith("960"))
			{
				Country = ECountry.cMaldives;
				return true;
			}
			if (PhoneNumber.StartsWith("223"))
			{
				Country = ECountry.cMali;
				return true;
			}
			if (PhoneNumber.StartsWith("356"))
			{
				Country = ECountry.cMalta;
				return true;
			}
			if (PhoneNumber.StartsWith("692"))
			{
				Country = ECountry.cMarshallIslands;
				return true;
			}
			if (PhoneNumber.StartsWith("596"))
			{
				Country = ECountry.cMartinique;
				return true;
			}
			if (PhoneNumber.StartsWith("222"))
			{
				Country = ECountry.cMauritania;
				return true;
			}
			if (PhoneNumber.StartsWith("230"))
			{
				Country = ECountry.cMauritius;
				return true;
			}
			if (PhoneNumber.StartsWith("269"))
			{
				Country = ECountry.cMayotte;
				return true;
			}
			if (PhoneNumber.StartsWith("691"))
			{
				Country = ECountry.cMicronesia;
				return true;
			}
			if (PhoneNumber.StartsWith("373"))
			{
				Country = ECountry.cMoldavia;
				return true;
			}
			if (PhoneNumber.StartsWith("377"))
			{
				Country = ECountry.cMonaco;
				return true;
			}
			if (PhoneNumber.StartsWith("976"))
			{
				Country = ECountry.cMongolia;
				return true;
			}
			if (PhoneNumber.StartsWith("212"))
			{
				Country = ECountry.cMorocco;
				return true;
			}
			if (PhoneNumber.StartsWith("258"))
			{
				Country = ECountry.cMozambique;
				return true;
			}
			if (PhoneNumber.StartsWith("264"))
			{
				Country = ECountry.cNamibia;
				return true;
			}
			if (PhoneNumber.StartsWith("674"))
			{
				Country = ECountry.cNauru;
				return true;
			}
			if (PhoneNumber.StartsWith("977"))
			{
				Country = ECountry.cNepal;
				return true;
			}
			if (PhoneNumber.StartsWith("599"))
			{
				Country = ECountry.cNetherlandsAntilles;
				return true;
			}
			if (PhoneNumber.StartsWith("687"))
			{
				Country = ECountry.cNewCaledonia;
				return true;
			}
			if (PhoneNumber.StartsWith("505"))
			{
				Country = ECountry.cNicaragua;
				return true;
			}
			if (PhoneNumber.StartsWith("227"))
			{
				Country = ECountry.cNiger;
				return true;
			}
			if (PhoneNumber.StartsWith("234"))
			{
				Country = ECountry.cNigeria;
				return true;
			}
			if (PhoneNumber.StartsWith("683"))
			{
				Country = ECountry.cNiue;
				return true;
			}
			if (PhoneNumber.StartsWith("672"))
			{
				Country = ECountry.cNorfolkIsland;
				return true;
			}
			if (PhoneNumber.StartsWith("850"))
			{
				Country = ECountry.cNorthKorea;
				return true;
			}
			if (PhoneNumber.StartsWith("968"))
			{
				Country = ECountry.cOman;
				return true;
			}
			if (PhoneNumber.StartsWith("680"))
			{
				Country = ECountry.cPalau;
				return true;
			}
			if (PhoneNumber.StartsWith("970"))
			{
				Country = ECountry.cPalestina;
				return true;
			}
			if (PhoneNumber.StartsWith("507"))
			{
				Country = ECountry.cPanama;
				return true;
			}
			if (PhoneNumber.StartsWith("675"))
			{
				Country = ECountry.cPapuaNewGuinea;
				return true;
			}
			if (PhoneNumber.StartsWith("595"))
			{
				Country = ECountry.cParaguay;
				return true;
			}
			if (PhoneNumber.StartsWith("693"))
			{
				Country = ECountry.cPitcairn;
				return true;
			}
			if (PhoneNumber.StartsWith("351"))
			{
				Country = ECountry.cPortugal;
				return true;
			}
			if (PhoneNumber.StartsWith("974"))
			{
				Country = ECountry.cQatar;
				return true;
			}
			if (PhoneNumber.StartsWith("262"))
			{
				Country = ECountry.cReunion;
				return true;
			}
			if (PhoneNumber.StartsWith("250"))
			{
				Country = ECountry.cRwanda;
				return true;
			}
			if (PhoneNumber.StartsWith("290"))
			{
				Country = ECountry.cSaintHelena;
				return true;
			}
			if (PhoneNumber.StartsWith("508"))
			{
				Country = ECountry.cSaintPierreAndMiquelon;
				return true;
			}
			if (PhoneNumber.StartsWith("685"))
			{
				Country = ECountry.cSamoa;
				return true;
			}
			if (PhoneNumber.StartsWith("378"))
			{
				Country = ECountry.cSanMarino;
				return true;
			}
			if (PhoneNumber.StartsWith("239"))
			{
				Country = ECountry.cSaoTomeAndPrincipe;
				return true;
			}
			if (PhoneNumber.StartsWith("966"))
			{
				Country = ECountry.cSaudiArabia;
				return true;
			}
			if (PhoneNumber.StartsWith("221"))
			{
				Country = ECountry.cSenegal;
				return true;
			}
			if (PhoneNumber.StartsWith("381"))
			{
				Country = ECountry.cSerbia;
				return true;
			}
			if (PhoneNumber.StartsWith("382"))
			{
				Country = ECountry.cMontenegro;
				return true;
			}
			if (PhoneNumber.StartsWith("248"))
			{
				Country = ECountry.cSeychelles;
				return true;
			}
			if (PhoneNumber.StartsWith("232"))
			{
				Country = ECountry.cSierraLeone;
				return true;
			}
			if (PhoneNumber.StartsWith("421"))
			{
				Country = ECountry.cSlovakia;
				return true;
			}
			if (PhoneNumber.StartsWith("386"))
			{
				Country = ECountry.cSlovenia;
				return true;
			}
			if (PhoneNumber.StartsWith("677"))
			{
				Country = ECountry.cSolomonIslands;
				return true;
			}
			if (PhoneNumber.StartsWith("252"))
			{
				Country = ECountry.cSomalia;
				return true;
			}
			if (PhoneNumber.StartsWith("995"))
			{
				Country = ECountry.cSouthGeorgiaAndTheSouthSandwichIslands;
				return true;
			}
			if (PhoneNumber.StartsWith("249"))
			{
				Country = ECountry.cSudan;
				return true;
			}
			if (PhoneNumber.StartsWith("597"))
			{
				Country = ECountry.cSuriname;
				return true;
			}
			if (PhoneNumber.StartsWith("268"))
			{
				Country = ECountry.cSwaziland;
				return true;
			}
			if (PhoneNumber.StartsWith("963"))
			{
				Country = ECountry.cSyrianArabRepublic;
				return true;
			}
			if (PhoneNumber.StartsWith("886"))
			{
				Country = ECountry.cTaiwan;
				return true;
			}
			if (PhoneNumber.StartsWith("992"))
			{
				Country = ECountry.cTajikistan;
				return true;
			}
			if (PhoneNumber.StartsWith("255"))
			{
				Country = ECountry.cTanzania;
				return true;
			}
			if (PhoneNumber.StartsWith("670"))
			{
				Country = ECountry.cTimorLeste;
				return true;
			}
			if (PhoneNumber.StartsWith("228"))
			{
				Country = ECountry.cTogo;
				return true;
			}
			if (PhoneNumber.StartsWith("690"))
			{
				Country = ECountry.cTokelau;
				return true;
			}
			if (PhoneNumber.StartsWith("676"))
			{
				Country = ECountry.cTonga;
				return true;
			}
			if (PhoneNumber.StartsWith("216"))
			{
				Country = ECountry.cTunisia;
				return true;
			}
			if (PhoneNumber.StartsWith("993"))
			{
				Country = ECountry.cTurkmenistan;
				return true;
			}
			if (PhoneNumber.StartsWith("688"))
			{
				Country = ECountry.cTuvalu;
				return true;
			}
			if (PhoneNumber.StartsWith("256"))
			{
				Country = ECountry.cUganda;
				return true;
			}
			if (PhoneNumber.StartsWith("380"))
			{
				Country = ECountry.cUkraine;
				return true;
			}
			if (PhoneNumber.StartsWith("971"))
			{
				Country = ECountry.cUnitedArabEmirates;
				return true;
			}
			if (PhoneNumber.StartsWith("598"))
			{
				Country = ECountry.cUruguay;
				return true;
			}
			if (PhoneNumber.StartsWith("998"))
			{
				Country = ECountry.cUzbekistan;
				return true;
			}
			if (PhoneNumber.StartsWith("678"))
			{
				Country = ECountry.cVanuatu;
				return true;
			}
			if (PhoneNumber.StartsWith("681"))
			{
				Country = ECountry.cWallisAndFutuna;
				return true;
			}
			if (PhoneNumber.StartsWith("967"))
			{
				Country = ECountry.cYemen;
				return true;
			}
			if (PhoneNumber.StartsWith("260"))
			{
				Country = ECountry.cZambia;
				return true;
			}
			if (PhoneNumber.StartsWith("263"))
			{
				Country = ECountry.cZimbabwe;
				return true;
			}
			// Two-digit codes. No two of them share a first pair of digits, so their order among
			// themselves does not change any result. "4930123456" reaches the "49" test and yields
			// Germany.
			if (PhoneNumber.StartsWith("58"))
			{
				Country = ECountry.cVenezuela;
				return true;
			}
			if (PhoneNumber.StartsWith("84"))
			{
				Country = ECountry.cVietnam;
				return true;
			}
			// Reached only after "441624" has been claimed for Isle of Man above. Jersey and
			// Guernsey, which share "44" in GetIDP_NDP_CC, are never returned here; their numbers
			// are reported as United Kingdom.
			if (PhoneNumber.StartsWith("44"))
			{
				Country = ECountry.cUnitedKingdom;
				return true;
			}
			if (PhoneNumber.StartsWith("90"))
			{
				Country = ECountry.cTurkey;
				return true;
			}
			if (PhoneNumber.StartsWith("66"))
			{
				Country = ECountry.cThailand;
				return true;
			}
			if (PhoneNumber.StartsWith("46"))
			{
				Country = ECountry.cSweden;
				return true;
			}
			if (PhoneNumber.StartsWith("41"))
			{
				Country = ECountry.cSwitzerland;
				return true;
			}
			if (PhoneNumber.StartsWith("82"))
			{
				Country = ECountry.cSouthKorea;
				return true;
			}
			if (PhoneNumber.StartsWith("34"))
			{
				Country = ECountry.cSpain;
				return true;
			}
			if (PhoneNumber.StartsWith("94"))
			{
				Country = ECountry.cSriLanka;
				return true;
			}
			if (PhoneNumber.StartsWith("27"))
			{
				Country = ECountry.cSouthAfrica;
				return true;
			}
			if (PhoneNumber.StartsWith("65"))
			{
				Country = ECountry.cSingapore;
				return true;
			}
			if (PhoneNumber.StartsWith("40"))
			{
				Country = ECountry.cRomania;
				return true;
			}
			if (PhoneNumber.StartsWith("51"))
			{
				Country = ECountry.cPeru;
				return true;
			}
			if (PhoneNumber.StartsWith("63"))
			{
				Country = ECountry.cPhilippines;
				return true;
			}
			if (PhoneNumber.StartsWith("48"))
			{
				Country = ECountry.cPoland;
				return true;
			}
			if (PhoneNumber.StartsWith("92"))
			{
				Country = ECountry.cPakistan;
				return true;
			}
			if (PhoneNumber.StartsWith("47"))
			{
				Country = ECountry.cNorway;
				return true;
			}
			if (PhoneNumber.StartsWith("64"))
			{
				Country = ECountry.cNewZealand;
				return true;
			}
			if (PhoneNumber.StartsWith("31"))
			{
				Country = ECountry.cNetherlands;
				return true;
			}
			if (PhoneNumber.StartsWith("95"))
			{
				Country = ECountry.cMyanmar;
				return true;
			}
			if (PhoneNumber.StartsWith("52"))
			{
				Country = ECountry.cMexico;
				return true;
			}
			if (PhoneNumber.StartsWith("60"))
			{
				Country = ECountry.cMalaysia;
				return true;
			}
			if (PhoneNumber.StartsWith("81"))
			{
				Country = ECountry.cJapan;
				return true;
			}
			if (PhoneNumber.StartsWith("62"))
			{
				Country = ECountry.cIndonesia;
				return true;
			}
			if (PhoneNumber.StartsWith("98"))
			{
				Country = ECountry.cIran;
				return true;
			}
			// Every "39" number becomes Italy. Vatican City State is returned only for the "379"
			// prefix tested earlier.
			if (PhoneNumber.StartsWith("39"))
			{
				Country = ECountry.cItaly;
				return true;
			}
			if (PhoneNumber.StartsWith("91"))
			{
				Country = ECountry.cIndia;
				return true;
			}
			if (PhoneNumber.StartsWith("36"))
			{
				Country = ECountry.cHungary;
				return true;
			}
			if (PhoneNumber.StartsWith("30"))
			{
				Country = ECountry.cGreece;
				return true;
			}
			if (PhoneNumber.StartsWith("49"))
			{
				Country = ECountry.cGermany;
				return true;
			}
			if (PhoneNumber.StartsWith("33"))
			{
				Country = ECountry.cFrance;
				return true;
			}
			if (PhoneNumber.StartsWith("20"))
			{
				Country = ECountry.cEgypt;
				return true;
			}
			if (PhoneNumber.StartsWith("45"))
			{
				Country = ECountry.cDenmark;
				return true;
			}
			if (PhoneNumber.StartsWith("53"))
			{
				Country = ECountry.cCuba;
				return true;
			}
			if (PhoneNumber.StartsWith("57"))
			{
				Country = ECountry.cColombia;
				return true;
			}
			if (PhoneNumber.StartsWith("56"))
			{
				Country = ECountry.cChile;
				return true;
			}
			if (PhoneNumber.StartsWith("86"))
			{
				Country = ECountry.cChina;
				return true;
			}
			if (PhoneNumber.StartsWith("55"))
			{
				Country = ECountry.cBrazil;
				return true;
			}
			if (PhoneNumber.StartsWith("32"))
			{
				Country = ECountry.cBelgium;
				return true;
			}
			// Australia is reported only after the Cocos (Keeling) Islands and Christmas Island
			// subranges at the top have been excluded.
			if (PhoneNumber.StartsWith("61"))
			{
				Country = ECountry.cAustralia;
				return true;
			}
			if (PhoneNumber.StartsWith("43"))
			{
				Country = ECountry.cAustria;
				return true;
			}
			if (PhoneNumber.StartsWith("54"))
			{
				Country = ECountry.cArgentina;
				return true;
			}
			if (PhoneNumber.StartsWith("93"))
			{
				Country = ECountry.cAfghanistan;
				return true;
			}
			// One-digit codes come last, so every longer code is tried first. Any "1" number that
			// no North American area code test caught, such as "19995550100", is reported as
			// United States.
			if (PhoneNumber.StartsWith("1"))
			{
				Country = ECountry.cUnitedStates;
				return true;
			}
			// A leading "7" is reported as Russian Federation, for example "74951234567".
			if (PhoneNumber.StartsWith("7"))
			{
				Country = ECountry.cRussianFederation;
				return true;
			}
			if (PhoneNumber.StartsWith("7"))
			{
				Country = ECountry.cKazakhstan;
				return true;
			}
			// Nothing matched. This includes digit strings that still carry an IDP, such as
			// "0049301234", because no test starts with "0".
			Country = ECountry.cUnknown;
			return false;
		}

		public static bool IsValidPhoneNumber(string PhoneNumber, ECountry Country, bool AnEmptyNumberIsValid)
		{
			// Shorthand that lets readability characters through the normalisation step as well.
			return IsValidPhoneNumber(PhoneNumber, Country, true, AnEmptyNumberIsValid);
		}

		/// <summary>
		/// Decides validity in two stages: a character scan on the trimmed text, then
		/// ApplyNumberPlan for Country, whose boolean becomes the answer. PhoneNumber is a by-value
		/// parameter, so the normalised text that ApplyNumberPlan produces is dropped and the
		/// caller's string is not changed. A null argument throws at Trim.
		/// </summary>
		public static bool IsValidPhoneNumber(string PhoneNumber, ECountry Country, bool AllowReadabilityChars, bool AnEmptyNumberIsValid)
		{
			PhoneNumber = PhoneNumber.Trim();
			// After Trim, whitespace-only input counts as empty, and AnEmptyNumberIsValid alone
			// then decides the result.
			if (PhoneNumber == String.Empty)
			{
				if (AnEmptyNumberIsValid)
					return true;
				return false;
			}
			// PlusCount counts every accepted character, not only '+', so the PlusCount == 0 test
			// admits a '+' only as the very first character. "+49 30" passes, while "0+49" and
			// "++49" fail.
			int PlusCount = 0;
			int DigitCount = 0;
			int NullCount = 0;
			foreach(char ch in PhoneNumber)
			{
				// Any character that is neither a digit, an IsReadabilityChar character nor that
				// first '+' rejects the number at once, so letters as in "030 1234 ext 5" make it
				// invalid. The scan accepts readability characters even when AllowReadabilityChars
				// is false.
				if ((PlusCount == 0 && ch == '+') ||
					char.IsDigit(ch) ||
					IsReadabilityChar(ch))
				{
					PlusCount++;
					if (char.IsDigit(ch))
					{
						DigitCount++;
						if (ch == '0')
						{
							NullCount++;
						}
					}
				}
				else
				{
					return false;
				}
			}
			// Fewer than two digits cannot form a number: "+1" and "(5)" fail here.
			if (DigitCount < 2)
			{
				return false;
			}
			// Digit strings made only of zeros, such as "000" or "00-00", are rejected before the
			// number plan sees them.
			if (NullCount == DigitCount)
			{
				return false;
			}

			// The default BCountry skips the country lookup, and no area code is supplied, so a
			// local number without its area code passes only through the fallback rules. Germany:
			// "030 1234" is valid, because it normalises to "4930 1234". Jersey (resCC_Only):
			// "01534123456" is invalid, but "+44 1534 123456" is valid.
			return ApplyNumberPlan(ref PhoneNumber, Country, AllowReadabilityChars, ECountry.cDefaultBCountry, null);
		}

		/// <summary>
		/// Matches two numbers after normalising both with ApplyNumberPlan for the same Country.
		/// Numbers that differ only in formatting or in prefix style therefore compare equal. For
		/// Germany, "030 123456", "0049 30 123456" and "+49 (30) 123456" all become "4930123456".
		/// The caller's strings are not changed, since both are by-value parameters.
		/// </summary>
		public static bool ComparePhoneNumbers(string Number1, string Number2, ECountry Country, bool EmptyNumbersDoNotMatch, bool OnlyValidNumbersCanMatch)
		{
			// Empty strings count as valid here exactly when EmptyNumbersDoNotMatch is false. The
			// second number is not checked once the first has failed.
			if (OnlyValidNumbersCanMatch)
			{
				bool valid1 = IsValidPhoneNumber(Number1, Country, !EmptyNumbersDoNotMatch);
				bool valid2 = valid1 && IsValidPhoneNumber(Number2, Country, !EmptyNumbersDoNotMatch);
				if (!valid1 || !valid2)
					return false;
			}
			// Readability characters are dropped here (false), so accepted numbers compare as
			// plain digits. A number that no rule accepts stays as passed in, formatting included,
			// and then matches only text that is identical apart from letter case.
			ApplyNumberPlan(ref Number1, Country, false, ECountry.cDefaultBCountry, null);
			ApplyNumberPlan(ref Number2, Country, false, ECountry.cDefaultBCountry, null);
			if (EmptyNumbersDoNotMatch)
			{
				// Only exactly empty strings are caught here. A blank " " is left unchanged by
				// ApplyNumberPlan and then compares like any other text.
				if (Number1 == String.Empty && Number2 == String.Empty)
					return false;
			}
            // Both ToLower and CompareTo use the current culture; a result of 0 means the two
            // strings sort as equal.
            return (Number1.ToLower().CompareTo(Number2.ToLower()) == 0);
		}

		/// <summary>
		/// Fallback test for numbers that matched no IDP, NDP or area code rule. It only decides
		/// and never changes the caller's string, which is why ApplyNumberPlan replaces a single
		/// leading zero itself afterwards. It returns true for two or more characters not starting
		/// with '0', for "00" followed by at least two more characters, and for a '0' followed by
		/// anything but '0' when a CC is passed. "49" → true; "0049" → true; "001" → false; "030" →
		/// true with CC, false without; "5" → false.
		/// </summary>
		public static bool CheckForDefaultPrefixes(string PhoneNumber, string CC = null)
		{
			if(PhoneNumber.Length >= 2)
			{
				if(PhoneNumber[0] == '0')
				{
					if(PhoneNumber[1] == '0')
					{
						PhoneNumber = PhoneNumber.Remove(0, 2);
						if(PhoneNumber.Length >= 2)
							return true;
					} else if(CC != null)
					{
						PhoneNumber.Remove(0, 1);
						PhoneNumber.Insert(0, CC);
						return true;
					}
				} else
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Removes an NDP left between the CC and the rest of an already international number: for
		/// Germany, "49030123456" becomes "4930123456". Only countries whose table row is
		/// resComplete are handled; every other result leaves PhoneNumber unchanged. The CC test
		/// runs on raw text, so a leading '+' or formatting character prevents any change.
		/// </summary>
		public static void CleanNationalDialingPrefix(ref string PhoneNumber, ECountry ACountry)
		{
			string IDP = string.Empty;
			string NDP = string.Empty;
			string CC = string.Empty;
			switch(GetIDP_NDP_CC(ACountry, ref IDP, ref NDP, ref CC))
			{
				case EResult.resFailed:
					break;
				case EResult.resComplete:
					// Any number that begins with CC is rebuilt here. With an empty NDP,
					// StartsWith is always true and nothing is removed, so the string comes back
					// unchanged. The digits after CC are not checked further: for the United
					// States, where CC and NDP are both "1", "112025550100" becomes "12025550100".
					if(PhoneNumber.StartsWith(CC))
					{
						PhoneNumber = PhoneNumber.Remove(0, CC.Length);
						if(PhoneNumber.StartsWith(NDP))
						{
							PhoneNumber = PhoneNumber.Remove(0, NDP.Length);
						}
						PhoneNumber = PhoneNumber.Insert(0, CC);
					}
					break;
				case EResult.resNDP_Unavailable:
					break;
				case EResult.resNDP_CC_Unavailable:
					break;
				case EResult.resCC_Only:
					break;
			}
		}

		/* The scenes above (when to apply the country codes and when not to do so) actually might be wrong for some		*
		 * countries. So better vote! :)																						*
		 * Justification for the values in this block:
		 * ------------------------------------------
		 * As there already is a difference between UN-DESA statistics and ITU-T (see comments) there are many differences
		 * out there. So here, sources are collected for every country to have a justification
		 * for the numbers provided.
		 * 
		 * Sources:
		 * http://countrycode.org/
		 * http://de.wikipedia.org/wiki/Liste_der_L%C3%A4ndervorwahlen_/_Zonencode
		 * http://www.haleytek.com/general_cc.php
		 * http://www.allcountryphonecode.com/
		 * http://de.reamaze.com/w/australia-country-code
		 * http://en.wikipedia.org/wiki/Mayotte
		 * http://en.wikipedia.org/wiki/Saint-Martin
		 * http://en.wikipedia.org/wiki/Saint_Martin_(France)
		 * http://en.wikipedia.org/wiki/Jersey
		 * http://de.wikipedia.org/wiki/Saint-Pierre_und_Miquelon
		 * 
		 */
		public static EResult GetIDP_NDP_CC(ECountry Country, ref string IDP, ref string NDP, ref string CC)
		{
			// Incoming ref values are discarded. The two defaults set next apply to every case
			// that does not override them, so a case that assigns only CC still reports IDP "00"
			// and NDP "0".
			IDP = string.Empty;
			NDP = string.Empty;
			CC = string.Empty;
			IDP = "00";
			NDP = "0";

			// Each case sets CC, overrides IDP or NDP only where they differ from the defaults,
			// and returns how complete the row is. Several members share one case and so one row:
			// Australia, Christmas Island and Cocos (Keeling) Islands all get CC "61". CC carries
			// no '+' and holds four digits for some North American areas, such as "1473".
			switch(Country)
			{
                case ECountry.cAfghanistan:
					CC = "93";
					return EResult.resComplete;
				case ECountry.cAlbania:
					CC = "355";
    				return EResult.resComplete;
				// An NDP need not be "0": with NDP "7", ApplyNumberPlan turns an Algerian
				// "721123456" into "21321123456".
				case ECountry.cAlgeria:
					CC = "213";
					NDP = "7";
    				return EResult.resComplete;
				case ECountry.cAndorra:
					CC = "376";
    				return EResult.resNDP_Unavailable;
				case ECountry.cAngola:
					CC = "244";
    				return EResult.resComplete;
				case ECountry.cAntarctica:
					CC = "672";
    				// resCC_Only: ApplyNumberPlan accepts numbers for this member only when they
    				// start with '+'.
    				return EResult.resCC_Only;
				case ECountry.cArgentina:
					CC = "54";
    				return EResult.resComplete;
				case ECountry.cArmenia:
					CC = "374";
					NDP = "8";
    				return EResult.resComplete;
				case ECountry.cAruba:
					CC = "297";
					// Clearing NDP to "" matters only in ApplyNumberPlan's area-code splice, where
					// an empty NDP strips nothing.
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cAustralia:
				case ECountry.cChristmasIsland:
				case ECountry.cCocos_Keeling_Islands:
					CC = "61";
    				return EResult.resComplete;
				case ECountry.cAustria:
					CC = "43";
    				return EResult.resComplete;
				case ECountry.cAzerbaijan:
					CC = "994";
					NDP = "8";
    				return EResult.resComplete;
				case ECountry.cBahrain:
					CC = "973";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cBangladesh:
					CC = "880";
    				return EResult.resComplete;
				case ECountry.cBelarus:
					CC = "375";
					// With IDP "810", "81049301234" loses those three digits in ApplyNumberPlan
					// and becomes "49301234". A number that starts with "8" but not with "810" is
					// treated as NDP plus national digits instead: "80171234567" becomes
					// "3750171234567".
					IDP = "810";
					NDP = "8";
    				return EResult.resComplete;
				case ECountry.cBelgium:
					CC = "32";
    				return EResult.resComplete;
				case ECountry.cBelize:
					CC = "501";
    				return EResult.resComplete;
				case ECountry.cBenin:
					CC = "229";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cBhutan:
					CC = "975";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cBolivia:
					CC = "591";
    				return EResult.resComplete;
				case ECountry.cBosniaAndHerzegovina:
					CC = "387";
    				return EResult.resComplete;
				case ECountry.cBotswana:
					CC = "267";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cBrazil:
					CC = "55";
    				return EResult.resComplete;
				case ECountry.cBritishIndianOceanTerritory:
					CC = "246";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cBruneiDarussalam:
					CC = "673";
    				return EResult.resComplete;
				case ECountry.cBulgaria:
					CC = "359";
    				return EResult.resComplete;
				case ECountry.cBurkinaFaso:
					CC = "226";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cBurundi:
					CC = "257";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cCambodia:
					CC = "855";
    				return EResult.resComplete;
				case ECountry.cCameroon:
					CC = "237";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cCapeVerde:
					CC = "238";
					// With a single "0" as IDP, ApplyNumberPlan treats any Cape Verde number with
					// a leading zero as dialled abroad and removes only that digit: "0351212345"
					// becomes "351212345".
					IDP = "0";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cCentralAfricanRepublic:
					CC = "236";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cChad:
					CC = "235";
					// A two-digit IDP: "1549301234" is taken as international for Chad and becomes
					// "49301234".
					IDP = "15";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cChile:
					CC = "56";
    				return EResult.resComplete;
				case ECountry.cChina:
					CC = "86";
    				return EResult.resComplete;
				case ECountry.cColombia:
					CC = "57";
    				return EResult.resComplete;
				case ECountry.cComoros:
					CC = "269";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cCongo:
					CC = "242";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cCookIslands:
					CC = "682";
					NDP = "00";
    				return EResult.resComplete;
				case ECountry.cCostaRica:
					CC = "506";
					IDP = "00";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cCoteDIvoire:
					CC = "225";
    				return EResult.resComplete;
				case ECountry.cCroatia:
					CC = "385";
    				return EResult.resComplete;
				case ECountry.cCuba:
					CC = "53";
					IDP = "119";
    				return EResult.resComplete;
				case ECountry.cCyprus:
					CC = "357";
					// An empty NDP with resComplete means ApplyNumberPlan prepends "357" to any
					// unprefixed Cypriot number, for example "22123456" → "35722123456". One
					// leading zero is dropped first, and numbers that already start with "357" are
					// taken as they are.
					NDP = "";
    				return EResult.resComplete;
                case ECountry.cCzechRepublic:
                    CC = "420";
					NDP = "";
                    return EResult.resComplete;
				case ECountry.cDemocraticRepublicOfCongo:
					CC = "243";
					NDP = "";
    				return EResult.resComplete;
				case ECountry.cDenmark:
					CC = "45";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cDjibouti:
					CC = "253";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cEcuador:
					CC = "593";
    				return EResult.resComplete;
				case ECountry.cEgypt:
					CC = "20";
    				return EResult.resComplete;
				case ECountry.cElSalvador:
					CC = "503";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cEquatorialGuinea:
					CC = "240";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cEritrea:
					CC = "291";
    				return EResult.resComplete;
				case ECountry.cEstonia:
					CC = "372";
					NDP = "";
    				return EResult.resComplete;
				case ECountry.cEthiopia:
					CC = "251";
    				return EResult.resComplete;
				case ECountry.cFalklandIslands_Malvinas_:
					CC = "500";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cFaroeIslands:
					CC = "298";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cFiji:
					CC = "679";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cFinland:
					CC = "358";
					IDP = "00";
    				return EResult.resComplete;
				case ECountry.cFrance:
					CC = "33";
    				return EResult.resComplete;
				case ECountry.cFrenchGuiana:
					CC = "594";
					IDP = "011";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cFrenchPolynesia:
					CC = "689";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cFrenchSouthernTerritories:
					CC = "689";
    				return EResult.resComplete;
				case ECountry.cGabon:
					CC = "241";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cGambia:
					CC = "220";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cGeorgia:
					CC = "995";
					IDP = "810";
					NDP = "8";
    				return EResult.resComplete;
				case ECountry.cGermany:
					CC = "49";
    				return EResult.resComplete;
				case ECountry.cGhana:
					CC = "233";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cGibraltar:
					CC = "350";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cGreece:
					CC = "30";
					NDP = "";
    				return EResult.resComplete;
				case ECountry.cGreenland:
					CC = "299";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cGrenada:
					CC = "1473";
					IDP = "011";
					NDP = "1";
    				return EResult.resComplete;
				case ECountry.cGuadeloupe:
					CC = "590";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cGuam:
					CC = "1671";
					IDP = "011";
					NDP = "1";
    				return EResult.resComplete;
				case ECountry.cGuatemala:
					CC = "502";
					NDP = "";
    				return EResult.resComplete;
				case ECountry.cGuinea:
					CC = "224";
    				return EResult.resComplete;
				case ECountry.cGuineaBissau:
					CC = "245";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cGuyana:
					CC = "592";
    				return EResult.resComplete;
				case ECountry.cHaiti:
					CC = "509";
    				return EResult.resComplete;
				case ECountry.cVaticanCityState_HolySee_:
					CC = "39";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cHonduras:
					CC = "504";
    				return EResult.resComplete;
				case ECountry.cHongKong:
					CC = "852";
					NDP = "";
    				return EResult.resComplete;
				case ECountry.cHungary:
					CC = "36";
					// A two-digit NDP must lead as a whole to be removed. A Hungarian "0112345"
					// misses "06", falls through to CheckForDefaultPrefixes, and still has its
					// single zero swapped for "36", giving "36112345".
					NDP = "06";
    				return EResult.resComplete;
				case ECountry.cIceland:
					CC = "354";
    				return EResult.resComplete;
				case ECountry.cIndia:
					CC = "91";
    				return EResult.resComplete;
				case ECountry.cIndonesia:
					CC = "62";
    				return EResult.resComplete;
				case ECountry.cIran:
					CC = "98";
    				return EResult.resComplete;
				case ECountry.cIraq:
					CC = "964";
    				return EResult.resComplete;
				case ECountry.cIreland:
					CC = "353";
    				return EResult.resComplete;
				case ECountry.cIsleOfMan:
					CC = "44";
    				return EResult.resComplete;
				case ECountry.cIsrael:
					CC = "972";
    				return EResult.resComplete;
				case ECountry.cItaly:
					CC = "39";
					// Italy's empty NDP is not turned into "0" by ApplyNumberPlan, unlike other
					// empty rows, so the national leading zero stays after "39".
					IDP = "00";
					NDP = "";
    				return EResult.resComplete;
				case ECountry.cJapan:
					CC = "81";
    				return EResult.resComplete;
				case ECountry.cJersey:
					CC = "44";
    				// Jersey shares CC "44" with the United Kingdom, but as resCC_Only it gets no
    				// IDP or NDP handling at all.
    				return EResult.resCC_Only;
				case ECountry.cJordan:
					CC = "962";
    				return EResult.resComplete;
				case ECountry.cKazakhstan:
					CC = "7";
					IDP = "810";
					NDP = "8";
    				return EResult.resComplete;
				case ECountry.cKenya:
					CC = "254";
					// ApplyNumberPlan tests the IDP before the NDP, so "00049…" is taken as
					// international for Kenya. "004930123" does not match the three-digit IDP; it
					// is handled as NDP "0" plus national digits and becomes "25404930123".
					IDP = "000";
    				return EResult.resComplete;
				case ECountry.cKiribati:
					CC = "686";
    				return EResult.resComplete;
				case ECountry.cKuwait:
					CC = "965";
    				return EResult.resComplete;
				case ECountry.cKyrgyzstan:
					CC = "996";
    				return EResult.resComplete;
				case ECountry.cLaos:
					CC = "856";
    				return EResult.resComplete;
				case ECountry.cLatvia:
					CC = "371";
					// NDP "8" is paired with resNDP_Unavailable here, so ApplyNumberPlan uses it
					// only to trim an area code that starts with "8".
					NDP = "8";
    				return EResult.resNDP_Unavailable;
				case ECountry.cLebanon:
					CC = "961";
    				return EResult.resComplete;
				case ECountry.cLesotho:
					CC = "266";
    				return EResult.resComplete;
				case ECountry.cLiberia:
					CC = "231";
					NDP = "22";
    				return EResult.resComplete;
				case ECountry.cLibyanArabJamahiriya:
					CC = "218";
    				return EResult.resComplete;
				case ECountry.cLiechtenstein:
					CC = "423";
					NDP = "";
    				return EResult.resComplete;
				case ECountry.cLithuania:
					CC = "370";
					NDP = "8";
    				return EResult.resComplete;
				case ECountry.cLuxembourg:
					CC = "352";
					NDP = "";
    				return EResult.resComplete;
				case ECountry.cMacao:
					CC = "853";
    				return EResult.resComplete;
				case ECountry.cMacedonia:
					CC = "389";
    				return EResult.resComplete;
				case ECountry.cMadagascar:
					CC = "261";
    				return EResult.resComplete;
				case ECountry.cMalawi:
					CC = "265";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cMalaysia:
					CC = "60";
    				return EResult.resComplete;
				case ECountry.cMaldives:
					CC = "960";
    				return EResult.resComplete;
				case ECountry.cMali:
					CC = "223";
    				return EResult.resComplete;
				case ECountry.cMalta:
					CC = "356";
					// Multi-digit NDPs such as "21" here and "22" for Liberia are stripped as a
					// whole when a number begins with them: a Maltese "21234567" becomes
					// "356234567".
					NDP = "21";
    				return EResult.resComplete;
				case ECountry.cMarshallIslands:
					CC = "692";
					IDP = "011";
					NDP = "1";
    				return EResult.resComplete;
				case ECountry.cMartinique:
					CC = "596";
    				return EResult.resComplete;
				case ECountry.cMauritania:
					CC = "222";
    				return EResult.resComplete;
				case ECountry.cMauritius:
					CC = "230";
					IDP = "020";
					NDP = "1";
    				return EResult.resComplete;
				case ECountry.cMayotte: // Formerly Mayotte Isl...; France has Colongne (+262) and Northern + Southern French Territories (+590, +594, +596, +687, +689, +508, +673)...
					CC = "269";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cMexico:
					CC = "52";
					// Mexican "0155123456" loses NDP "01" in ApplyNumberPlan and becomes
					// "5255123456".
					NDP = "01";
    				return EResult.resComplete;
				case ECountry.cMicronesia:
					CC = "691";
					IDP = "011";
					NDP = "1";
    				return EResult.resComplete;
				case ECountry.cMoldavia:
					CC = "373";
    				return EResult.resComplete;
				case ECountry.cMonaco:
					CC = "377";
    				return EResult.resComplete;
				case ECountry.cMongolia:
					CC = "976";
					NDP = "0";
    				return EResult.resComplete;
				case ECountry.cMontenegro:
					CC = "382";
    				return EResult.resComplete;
				case ECountry.cMorocco:
				case ECountry.cWesternSahara:
					CC = "212";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cMozambique:
					CC = "258";
    				return EResult.resComplete;
				case ECountry.cMyanmar:
					CC = "95";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cNamibia:
					CC = "264";
    				return EResult.resComplete;
				case ECountry.cNauru:
					CC = "674";
    				return EResult.resComplete;
				case ECountry.cNepal:
					CC = "977";
    				return EResult.resComplete;
				case ECountry.cNetherlands:
					CC = "31";
    				return EResult.resComplete;
				case ECountry.cNetherlandsAntilles:
					CC = "599";
    				return EResult.resComplete;
				case ECountry.cNewCaledonia:
					CC = "687";
    				return EResult.resComplete;
				case ECountry.cNewZealand:
					CC = "64";
    				return EResult.resComplete;
				case ECountry.cNicaragua:
					CC = "505";
    				return EResult.resComplete;
				case ECountry.cNiger:
					CC = "227";
    				return EResult.resComplete;
				case ECountry.cNigeria:
					CC = "234";
    				return EResult.resComplete;
				case ECountry.cNiue:
					CC = "683";
					NDP = "";
    				return EResult.resComplete;
				case ECountry.cHeardIslandAndMcdonaldIslands:
				case ECountry.cNorfolkIsland:
					CC = "672";
					NDP = "";
    				return EResult.resComplete;
				case ECountry.cNorthKorea:
					CC = "850";
    				return EResult.resComplete;
				case ECountry.cNorthernMarianaIslands:
					CC = "1670";
					IDP = "011";
					NDP = "1";
    				return EResult.resComplete;
				case ECountry.cBouvetIsland:
				case ECountry.cNorway:
				case ECountry.cSvalbardAndJanMayen:
					CC = "47";
					NDP = "";
    				return EResult.resComplete;
				case ECountry.cOman:
					CC = "968";
    				return EResult.resComplete;
				case ECountry.cPakistan:
					CC = "92";
    				return EResult.resComplete;
				case ECountry.cPalau:
					CC = "680";
					IDP = "011";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cPalestina:
					CC = "970";
    				return EResult.resComplete;
				case ECountry.cPanama:
					CC = "507";
    				return EResult.resComplete;
				case ECountry.cPapuaNewGuinea:
					CC = "675";
					IDP = "05";
    				return EResult.resNDP_Unavailable;
				case ECountry.cParaguay:
					CC = "595";
    				return EResult.resComplete;
				case ECountry.cPeru:
					CC = "51";
    				return EResult.resComplete;
				case ECountry.cPhilippines:
					CC = "63";
					NDP = "0";
    				return EResult.resComplete;
				case ECountry.cPitcairn:
					CC = "64";
    				return EResult.resComplete;
				case ECountry.cPoland:
					CC = "48";
    				return EResult.resComplete;
				case ECountry.cPortugal:
					CC = "351";
					NDP = "";
    				return EResult.resComplete;
				case ECountry.cQatar:
					CC = "974";
    				return EResult.resComplete;
				case ECountry.cReunion:
					CC = "262";
    				return EResult.resComplete;
				case ECountry.cRomania:
					CC = "40";
    				return EResult.resComplete;
				case ECountry.cRussianFederation:
					CC = "7";
					IDP = "810";
					NDP = "8";
    				return EResult.resComplete;
				case ECountry.cRwanda:
					CC = "250";
    				return EResult.resComplete;
				case ECountry.cSaintHelena:
					CC = "290";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cSaintPierreAndMiquelon:
					CC = "508";
    				return EResult.resComplete;
				case ECountry.cSamoa:
					CC = "685";
					IDP = "0";
					NDP = "0";
    				return EResult.resComplete;
				case ECountry.cSanMarino:
					CC = "378";
    				return EResult.resComplete;
				case ECountry.cSaoTomeAndPrincipe:
					CC = "239";
    				return EResult.resComplete;
				case ECountry.cSaudiArabia:
					CC = "966";
    				return EResult.resComplete;
				case ECountry.cSenegal:
					CC = "221";
    				return EResult.resComplete;
				case ECountry.cSerbia:
					CC = "381";
    				return EResult.resComplete;
				case ECountry.cSeychelles:
					CC = "248";
    				return EResult.resComplete;
				case ECountry.cSierraLeone:
					CC = "232";
    				return EResult.resComplete;
				case ECountry.cSingapore:
					CC = "65";
					NDP = "";
    				return EResult.resComplete;
				case ECountry.cSlovakia:
					CC = "421";
    				return EResult.resComplete;
				case ECountry.cSlovenia:
					CC = "386";
    				return EResult.resComplete;
				case ECountry.cSolomonIslands:
					CC = "677";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cSomalia:
					CC = "252";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cSouthAfrica:
					CC = "27";
    				return EResult.resComplete;
				case ECountry.cSouthGeorgiaAndTheSouthSandwichIslands:
					CC = "995";
					IDP = "810";
					NDP = "8";
    				return EResult.resComplete;
				case ECountry.cSouthKorea:
					CC = "82";
					IDP = "00";
					NDP = "0";
    				return EResult.resComplete;
				case ECountry.cSpain:
					CC = "34";
					NDP = "";
    				return EResult.resComplete;
				case ECountry.cSriLanka:
					CC = "94";
					IDP = "00";
    				return EResult.resComplete;
				case ECountry.cSudan:
					CC = "249";
    				return EResult.resComplete;
				case ECountry.cSuriname:
					CC = "597";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cSwaziland:
					CC = "268";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cSweden:
					CC = "46";
    				return EResult.resComplete;
				case ECountry.cSwitzerland:
					CC = "41";
    				return EResult.resComplete;
				case ECountry.cSyrianArabRepublic:
					CC = "963";
    				return EResult.resComplete;
				case ECountry.cTaiwan:
					CC = "886";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cTajikistan:
					CC = "992";
					IDP = "810";
					NDP = "8";
    				return EResult.resComplete;
				case ECountry.cTanzania:
					CC = "255";
    				return EResult.resComplete;
				case ECountry.cThailand:
					CC = "66";
    				return EResult.resComplete;
				case ECountry.cTimorLeste:
					CC = "670";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cTogo:
					CC = "228";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cTokelau:
					CC = "690";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cTonga:
					CC = "676";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cTunisia:
					CC = "216";
    				return EResult.resComplete;
				case ECountry.cTurkey:
					CC = "90";
    				return EResult.resComplete;
				case ECountry.cTurkmenistan:
					CC = "993";
					IDP = "810";
					NDP = "8";
    				return EResult.resComplete;
				case ECountry.cTuvalu:
					CC = "688";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cUganda:
					CC = "256";
    				return EResult.resComplete;
				case ECountry.cUkraine:
					CC = "380";
					IDP = "810";
					NDP = "8";
    				return EResult.resComplete;
				case ECountry.cUnitedArabEmirates:
					CC = "971";
					NDP = "";
    				return EResult.resComplete;
				case ECountry.cUnitedKingdom:
					CC = "44";
    				return EResult.resComplete;
				case ECountry.cCanada:
				case ECountry.cDominicanRepublic:
				case ECountry.cPuertoRico:
				case ECountry.cUnitedStates:
					// North American group with CC "1", IDP "011" and NDP "1". "12025550100" loses
					// NDP "1" and gets CC "1" back, so it is unchanged. "01149301234" becomes
					// "49301234". A bare "2025550100" is accepted as it is through
					// CheckForDefaultPrefixes.
					CC = "1";
					IDP = "011";
					NDP = "1";
    				return EResult.resComplete;
				case ECountry.cAmericanSamoa:
					// Areas with their own four-digit CC keep NDP "1" and IDP "011". For American
					// Samoa, "15551234" loses NDP "1" and becomes "16845551234".
					CC = "1684";
					IDP = "011";
					NDP = "1";
    				return EResult.resComplete;
				case ECountry.cAnguilla:
					CC = "1264";
					IDP = "011";
					NDP = "1";
    				return EResult.resComplete;
				case ECountry.cAntiguaAndBarbuda:
					CC = "1268";
					IDP = "011";
					NDP = "1";
    				return EResult.resComplete;
				case ECountry.cBahamas:
					CC = "1242";
					IDP = "011";
					NDP = "1";
    				return EResult.resComplete;
				case ECountry.cBarbados:
					CC = "1246";
					IDP = "011";
					NDP = "1";
    				return EResult.resComplete;
				case ECountry.cBermuda:
					CC = "1441";
					IDP = "011";
					NDP = "1";
    				return EResult.resComplete;
				case ECountry.cCaymanIslands:
					CC = "1345";
					IDP = "011";
					NDP = "1";
    				return EResult.resComplete;
				case ECountry.cDominica:
					CC = "1767";
					IDP = "011";
					NDP = "1";
    				return EResult.resComplete;
				case ECountry.cJamaica:
					CC = "1876";
					IDP = "011";
					NDP = "1";
    				return EResult.resComplete;
				case ECountry.cMontserrat:
					CC = "1664";
					IDP = "011";
					NDP = "1";
    				return EResult.resComplete;
				case ECountry.cSaintKittsAndNevis:
					CC = "1869";
					IDP = "011";
					NDP = "1";
    				return EResult.resComplete;
				case ECountry.cSaintLucia:
					CC = "1758";
					IDP = "011";
					NDP = "1";
    				return EResult.resComplete;
				case ECountry.cSaintVincentAndTheGrenadines:
					CC = "1784";
					IDP = "011";
					NDP = "1";
    				return EResult.resComplete;
				case ECountry.cTrinidadAndTobago:
					CC = "1868";
					IDP = "011";
					NDP = "1";
    				return EResult.resComplete;
				case ECountry.cTurksAndCaicosIslands:
					CC = "1649";
					IDP = "011";
					NDP = "1";
    				return EResult.resComplete;
				case ECountry.cVirginIslands_British_:
					CC = "1284";
					IDP = "011";
					NDP = "1";
    				return EResult.resComplete;
				case ECountry.cVirginIslands_US_:
					CC = "1340";
					IDP = "011";
					NDP = "1";
    				return EResult.resComplete;
				case ECountry.cUnitedStatesMinorOutlyingIslands:
					// Only CC is set here, so IDP and NDP come from the defaults "00" and "0", not
					// from the "011"/"1" pair of the other "1" rows.
					CC = "1";
    				return EResult.resComplete;
				case ECountry.cUruguay:
					CC = "598";
    				return EResult.resComplete;
				case ECountry.cUzbekistan:
					CC = "998";
					IDP = "810";
					NDP = "8";
    				return EResult.resComplete;
				case ECountry.cVanuatu:
					CC = "678";
					IDP = "011";
					NDP = "";
    				return EResult.resNDP_Unavailable;
				case ECountry.cVenezuela:
					CC = "58";
					IDP = "00";
					NDP = "0";
    				return EResult.resComplete;
				case ECountry.cVietnam:
					CC = "84";
    				return EResult.resComplete;
				case ECountry.cWallisAndFutuna:
					CC = "681";
					IDP = "19";
					NDP = "";
    				return EResult.resNDP_Unavailable;
                case ECountry.cYemen:
					CC = "967";
    				return EResult.resComplete;
				case ECountry.cZambia:
					CC = "260";
    				return EResult.resComplete;
				case ECountry.cZimbabwe:
					CC = "263";
    				return EResult.resComplete;
				// Don't know what to tell here.
				case ECountry.cGuernsey:
					// These members get only a CC, so ApplyNumberPlan leaves their numbers
					// unconverted unless they start with '+'.
					CC = "44";
					return EResult.resCC_Only;
				case ECountry.cSaintBarthelemy:
					CC = "358";
					return EResult.resCC_Only;
				case ECountry.cAlandIslands:
					CC = "358";
    				return EResult.resCC_Only;
				case ECountry.cSaintMartin_FrenchPart:
					CC = "1";
					return EResult.resCC_Only;

			}
			// Members without a case, including cUnknown and the negative members, end here with
			// CC empty and the defaults "00" and "0" still in IDP and NDP.
			return EResult.resNDP_CC_Unavailable;
		}

		

		#region Foreign Phone Number

		/// <summary>
		/// Compares raw text without any country rules: the lowercased Number1 must contain the
		/// lowercased Number2 as a substring, so the test is one-sided. "+49 30 123456" contains
		/// "30 123456" and matches, but swapped arguments do not, and "30-123456" fails because
		/// formatting must agree. With OnlyValidNumbersCanMatch false, an empty Number2 is
		/// contained in any Number1, unless both are empty and EmptyNumbersDoNotMatch is set.
		/// </summary>
		public static bool ComparePhoneNumbersNoCountry(string Number1, string Number2, bool EmptyNumbersDoNotMatch, bool OnlyValidNumbersCanMatch)
        {
            // The second number is checked only when the first is valid. Empty strings count as
            // valid exactly when EmptyNumbersDoNotMatch is false. No trimming happens before the
            // emptiness test on the next branch.
            if (OnlyValidNumbersCanMatch && ((!IsValidPhoneNumberNoCountry(Number1, !EmptyNumbersDoNotMatch) || !IsValidPhoneNumberNoCountry(Number2, !EmptyNumbersDoNotMatch))))
                return false;
            else if (EmptyNumbersDoNotMatch && Number1 == String.Empty && Number2 == String.Empty)
                return false;
            else
                return (Number1.ToLower().Contains(Number2.ToLower()));
		}

		public static bool IsValidPhoneNumberNoCountry(string PhoneNumber, bool AnEmptyNumberIsValid)
		{
			// Shorthand for the full check below, passing true for AllowReadabilityChars.
			return IsValidPhoneNumberNoCountry(PhoneNumber, true, AnEmptyNumberIsValid);
		}

		/// <summary>
		/// Runs the same character scan as IsValidPhoneNumber: trim, empty handling, '+' only in
		/// first place, digits and readability characters only, and at least two digits. It neither
		/// rejects all-zero numbers nor applies a number plan, so "00" and "+0 0" are valid here.
		/// </summary>
		public static bool IsValidPhoneNumberNoCountry(string PhoneNumber, bool AllowReadabilityChars, bool AnEmptyNumberIsValid)
		{
			PhoneNumber = PhoneNumber.Trim();
			if (PhoneNumber == String.Empty)
			{
				if (AnEmptyNumberIsValid)
					return true;
				return false;
			}
			int PlusCount = 0;
			int DigitCount = 0;
			foreach (char ch in PhoneNumber)
			{
				if ((PlusCount == 0 && ch == '+') ||
					char.IsDigit(ch) ||
					IsReadabilityChar(ch))
				{
					// As in IsValidPhoneNumber, this counter grows with every accepted character,
					// which limits '+' to the first position.
					PlusCount++;
					if (char.IsDigit(ch))
					{
						DigitCount++;
					}
				}
				else
				{
					return false;
				}
			}
			// Two digits is the minimum after trimming: "+1 " fails, while "12" and "(1) 2" pass.
			if (DigitCount < 2)
			{
				return false;
			}

			return true;
		}

		#endregion
	}
}
