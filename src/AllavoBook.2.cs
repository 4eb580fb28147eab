/*
 * Stores a fixed table of character-pair bonds and returns their text in Spanish or English,
 * chosen from the game's current language at the moment of each read. Each Bond pairs two
 * body-name strings with five bilingual texts: the bond's name, a combo name, a combo description,
 * and one half for each side of the pair. Of scans the table for a pair in either order and
 * returns null when there is none. Half and Other then resolve the other parts from the caller's
 * side of the pair. Text.Now and Pick both read the Spanish property on every call, so nothing
 * here caches a language choice. fallbackNames maps the same body-name constants to plain display
 * names, and bonds is built from those constants.
 */
using System;
using System.Collections.Generic;
using RoR2;

namespace DravaRio
{
	/// <summary>
	/// Shared index of Allavo: when two characters stand in the same party,
	/// the game has a bond between them. Each character holds a half of it;
	/// the combo needs both. Every text is given in Spanish and English.
	/// </summary>
	public static class AllavoBook
	{
		// Body names of the characters.
		const string NS = "NarutoShippudenBody", SG = "NarutoSageBody",
			SS = "SasukeShippudenBody", TK = "SasukeMangekyouBody",
			MN = "MinatoBody", N6 = "NarutoSixPathsBody",
			SR = "SasukeRinneganBody",
			HK = "HakuBody", ZB = "ZabuzaBody";

		/// <summary>
		/// Recomputed on every read with nothing stored, so a language change during play shows up
		/// on the next call to Pick or Text.Now without any reset.
		/// </summary>
		public static bool Spanish
		{
			// A null language name becomes an empty string, which does not start with "es", so
			// English is used. The check is a case-sensitive prefix test: "es" and "es-ES" select
			// Spanish, while "en" or "ES" select English.
			get { return (RoR2.Language.currentLanguageName ?? "")
				.StartsWith("es"); }
		}

		/// <summary>
		/// Chooses between two strings that are not wrapped in a Text, using the same rule as
		/// Text.Now. Both arguments are evaluated by the caller before the choice, so any work done
		/// to build the unused one is still paid.
		/// </summary>
		public static string Pick(string es, string en)
		{
			return Spanish ? es : en;
		}

		// Spanish before English.
		public class Text
		{
			/// <summary>
			/// Both fields are public and writable, and the constructor does not check them. If the
			/// field for the active language is null, Now returns null rather than falling back to
			/// the other language.
			/// </summary>
			public string es, en;
			/// <summary>
			/// The parameter order is Spanish first, then English, and every entry in bonds depends
			/// on it. Swapping the two arguments in an entry would show that entry's Spanish in
			/// English games and the reverse, with no error raised.
			/// </summary>
			public Text(string es, string en) { this.es = es; this.en = en; }
			/// <summary>
			/// Reads the language at each access. A caller that stores the returned string keeps
			/// the language that was active then, even after the game language changes.
			/// </summary>
			public string Now { get { return Spanish ? es : en; } }
		}

		/// <summary>
		/// An unordered pair of bodies for lookup purposes. The order of a and b still matters,
		/// though, because halfA belongs to a and halfB to b. The class only holds text: nothing in
		/// it parses or applies the percentages, ranges or durations written in the strings.
		/// </summary>
		public class Bond
		{
			/// <summary>
			/// Body names as used by the constants above. They are compared with ordinary string
			/// equality, which is ordinal and case-sensitive, so a differently cased name will
			/// never match.
			/// </summary>
			public string a, b;
			/// <summary>
			/// name and comboName are titles, while combo and the two halves are descriptions. Some
			/// comboName entries repeat the same words in both languages, but they still go through
			/// Text so that callers can treat every field the same way.
			/// </summary>
			public Text name, comboName, combo, halfA, halfB;

			/// <summary>This character's half of the bond.</summary>
			public Text Half(string character)
			{
				// Any input other than a yields halfB, including a body outside the pair. For
				// example, Half("MinatoBody") on the Naruto–Sasuke bond returns Sasuke's half.
				// Callers should only pass a or b, usually the bond's own side as returned by Of.
				return character == a ? halfA : halfB;
			}

			/// <summary>The other character of the pair.</summary>
			public string Other(string character)
			{
				// Like Half, this only tests against a. On the Naruto–Sasuke bond,
				// Other("SasukeShippudenBody") gives "NarutoShippudenBody", but Other("HakuBody")
				// also gives "SasukeShippudenBody" because it is not a. Pass only a member of the
				// pair.
				return character == a ? b : a;
			}
		}

		/// <summary>The bond between two bodies, whichever side each is on.</summary>
		public static Bond Of(string first, string second)
		{
			// This is a linear scan in array order that returns the first match.
			// Of("SasukeShippudenBody", "NarutoShippudenBody") finds Team 7 through the second
			// clause, since that entry stores Naruto as a. With the current 22 entries no
			// unordered pair appears twice, so order has no effect yet. If a duplicate pair were
			// added, the later entry could never be reached.
			foreach (var bond in bonds)
				if ((bond.a == first && bond.b == second)
					|| (bond.a == second && bond.b == first))
					return bond;
			// Null means the two bodies share no bond. This includes passing the same body twice,
			// because no entry has a equal to b, and pairs that cross groups such as Haku with
			// Naruto. Callers must check for null before reading any field.
			return null;
		}

		/// <summary>Last-resort display names.</summary>
		public static readonly Dictionary<string, string> fallbackNames =
			new Dictionary<string, string>()
		{
			{ NS, "Naruto" },
			{ SG, "Naruto (Sage)" },
			{ SS, "Sasuke" },
			{ TK, "Sasuke (Taka)" },
			{ MN, "Minato" },
			{ N6, "Naruto (Six Paths)" },
			{ SR, "Sasuke (Rinnegan)" },
			{ HK, "Haku" },
			{ ZB, "Zabuza" },
		};

		// The bonds, one per Allavo in the game.
		public static readonly Bond[] bonds = new Bond[]
		{
			// Naruto & Sasuke — the original bond
			new Bond {
				// NS, SS and the other names are compile-time constants, so their values are
				// available to these initializers regardless of field order. In this entry halfA
				// speaks to Naruto about Sasuke's kills and halfB speaks to Sasuke about Naruto's
				// clones. Swapping a and b without swapping the halves would give each player the
				// other's description.
				a = NS, b = SS,
				name = new Text("Equipo 7", "Team 7"),
				halfA = new Text(
					"Cada baja de Sasuke te da Experiencia (+6 % de velocidad de ataque, 8 s): +1, élite +3, jefe +5.",
					"Each of Sasuke's kills gives you Experience (+6% attack speed, 8 s): +1, elite +3, boss +5."),
				halfB = new Text(
					"Al lanzar el remate de la Kusanagi, los clones libres de Naruto cerca de ti hacen su remate «¡U-zu-ma-ki!».",
					"Throwing Kusanagi's finisher makes Naruto's free clones near you perform their \"U-zu-ma-ki!\" finisher."),
				comboName = new Text("Rasengan × Chidori", "Rasengan × Chidori"),
				combo = new Text(
					"Aparecen ante el objetivo y chocan el Rasengan y el Chidori en una cúpula de chakra que estalla: 2 × 3200 % en 15 m, aturde.",
					"Both appear before the target and clash Rasengan and Chidori into a chakra dome that bursts: 2 × 3200% in 15 m, stuns."),
			},
			// Naruto Sage & Sasuke Taka
			new Bond {
				a = SG, b = TK,
				name = new Text("Viento y llamas negras",
					"Wind and Black Flames"),
				halfA = new Text(
					"A 30 m de Taka con el Susanoo listo, el golpe que te dejaría bajo el 30 % se bloquea: 2 s invencible con su costillar (su Susanoo se recarga).",
					"Within 30 m of Taka with Susanoo ready, a hit that would drop you below 30% is blocked: 2 s invincible in his ribcage (his Susanoo recharges)."),
				halfB = new Text(
					"El Rasengan Gigante o el Rasen-Shuriken del Sage sobre un enemigo en llamas extiende tu Amaterasu a los 2 más cercanos, tan fuerte como haya crecido.",
					"The Sage's Giant Rasengan or Rasen-Shuriken on a burning enemy spreads your Amaterasu to the 2 nearest, as strong as it has grown."),
				comboName = new Text("Enton: Rasen-Shuriken",
					"Enton: Rasen-Shuriken"),
				combo = new Text(
					"Taka prende el Rasen-Shuriken con Amaterasu: una esfera negra atrae y quema todo, y estalla: 2 × 2800 %.",
					"Taka sets the Rasen-Shuriken ablaze with Amaterasu: a black sphere pulls and burns everything, then bursts: 2 × 2800%."),
			},
			// Naruto & Naruto Sage — Myoboku
			new Bond {
				a = NS, b = SG,
				name = new Text("Clones del monte Myōboku",
					"Mount Myōboku Clones"),
				halfA = new Text(
					"Tus clones a 30 m del Sage golpean con el Kumite de la Rana (×1,5).",
					"Your clones within 30 m of the Sage strike with Frog Kumite (×1.5)."),
				halfB = new Text(
					"Cada clon de Naruto que se deshace a 60 m te da +1 punto de energía natural y adelanta 3 s tus clones ocultos.",
					"Each of Naruto's clones dispelled within 60 m gives you +1 point of natural energy and speeds up your hidden clones by 3 s."),
				comboName = new Text("Chō Ōdama Rasen Tarengan",
					"Chō Ōdama Rasen Tarengan"),
				combo = new Text(
					"8 clones de Naruto rodean al objetivo y cargan con Rasengan (225 % cada uno); después caen desde lo alto con la Ultra Gigante del Sage: 2 × 2500 %.",
					"8 of Naruto's clones surround the target and charge with Rasengan (225% each); then both dive with the Sage's Ultra Giant Rasengan: 2 × 2500%."),
			},
			// Sasuke & Sasuke Taka
			new Bond {
				a = SS, b = TK,
				name = new Text("Sangre Uchiha", "Uchiha Blood"),
				halfA = new Text(
					"Lo que arde con el Amaterasu de Taka cuenta como ardiendo para tu calor; si arde en la zona de Kirin, +20 de calor.",
					"Whatever burns with Taka's Amaterasu counts as burning for your heat; burning inside Kirin's area, +20 heat."),
				halfB = new Text(
					"Los golpes de Sasuke marcan con tu Sharingan 6 s: tu Amaterasu los busca y tus jutsus les hacen +20 %.",
					"Sasuke's hits mark enemies with your Sharingan for 6 s: your Amaterasu seeks them and your jutsu deal +20%."),
				comboName = new Text("Corte cruzado del halcón",
					"Hawk Cross Cut"),
				combo = new Text(
					"8 tajos cruzados alrededor del objetivo (2 × 120 % cada uno) y un aspa final: 2 × 2500 %, aturde 2 s.",
					"8 crossing slashes around the target (2 × 120% each) and a final cross: 2 × 2500%, stuns for 2 s."),
			},
			// Naruto & Sasuke Taka
			new Bond {
				a = NS, b = TK,
				name = new Text("Promesa", "Promise"),
				halfA = new Text(
					"Tus clones hacen crítico siempre a los marcados por el Sharingan de Taka.",
					"Your clones always crit enemies marked by Taka's Sharingan."),
				halfB = new Text(
					"Contraataque: cada esquiva perfecta manda los clones libres de Naruto (40 m) a por el atacante con Rasengan (250 %).",
					"Counterattack: every perfect dodge sends Naruto's free clones (40 m) after the attacker with Rasengan (250%)."),
				comboName = new Text("Fūma del Equipo 7",
					"Team 7 Fūma"),
				combo = new Text(
					"Naruto se vuelve el Fūma y Taka lo lanza en llamas negras (400 % a cada enemigo, hasta 8); Naruto cae con un Rasengan: 2 × 2900 %.",
					"Naruto becomes the Fūma and Taka throws it in black flames (400% per enemy, up to 8); Naruto drops with a Rasengan: 2 × 2900%."),
			},
			// Naruto Sage & Sasuke Shippuden
			new Bond {
				a = SG, b = SS,
				name = new Text("Senjutsu y sello maldito",
					"Senjutsu and Cursed Seal"),
				halfA = new Text(
					"Mientras Sasuke está transformado, recoges el doble de energía natural: cargas y puntos.",
					"While Sasuke is transformed, you gather twice the natural energy: charges and points."),
				halfB = new Text(
					"Cada carga de energía natural del Sage te llena un 5 % el sello; con un Sage meditando a 40 m, el sello se gasta al 20 %.",
					"Each natural energy charge the Sage gains fills 5% of your seal; with a Sage meditating within 40 m, the seal drains at 20%."),
				comboName = new Text("Arte Sabio: Goemon",
					"Sage Art: Goemon"),
				combo = new Text(
					"Fukasaku y Shima, sobre el pergamino del Sage, escupen su aceite; el viento del Sage lo empuja y Sasuke lo prende con su Katon: una ola de aceite ardiendo arrasa la zona (6 × 100 % de cada uno) y estalla: 2 × 2500 %.",
					"Fukasaku and Shima, on the Sage's scroll, spit their oil; the Sage's wind drives it and Sasuke's Fire Style sets it alight: a wave of burning oil sweeps the area (6 × 100% each) and erupts: 2 × 2500%."),
			},
			// Naruto & Minato
			new Bond {
				a = MN, b = NS,
				name = new Text("Padre e hijo", "Father and Son"),
				halfA = new Text(
					"Los clones de Naruto son marcas del Hiraishin: al aparecer junto a uno, el clon lanza un Rasengan al enemigo más cercano.",
					"Naruto's clones are Hiraishin marks: flashing next to one makes it throw a Rasengan at the nearest enemy."),
				halfB = new Text(
					"Tu Rasengan (o el de un clon) sobre un enemigo con sellos de Minato estalla otra vez, dorado: 75 % en 6 m.",
					"Your Rasengan (or a clone's) on an enemy carrying Minato's seals bursts again in gold: 75% in 6 m."),
				comboName = new Text("Rasengan doble", "Double Rasengan"),
				combo = new Text(
					"Minato lanza dos kunai junto al objetivo, aparecen en ellos y clavan el Rasengan a la vez: 2 × 3200 % en 12 m.",
					"Minato throws two kunai beside the target, both flash to them and drive their Rasengan in at once: 2 × 3200% in 12 m."),
			},
			// Minato & Naruto Sage
			new Bond {
				a = MN, b = SG,
				name = new Text("La fórmula del maestro",
					"The Master's Formula"),
				halfA = new Text(
					"Cada golpe del Kumite de la Rana del Sage escribe uno de tus sellos.",
					"Each of the Sage's Frog Kumite hits writes one of your seals."),
				halfB = new Text(
					"Tu primer golpe sobre cada fórmula que puso Minato te da +3 puntos de energía natural y +1 carga.",
					"Your first hit on each formula Minato placed gives you +3 points of natural energy and +1 charge."),
				comboName = new Text("Rasen-Shuriken del Hiraishin",
					"Hiraishin Rasen-Shuriken"),
				combo = new Text(
					"Minato atrapa el Rasen-Shuriken y lo lleva por 4 kunai (300 % cada estallido) antes de soltarlo sobre el objetivo: 2 × 2900 %.",
					"Minato catches the Rasen-Shuriken and flashes it across 4 kunai (300% per burst) before dropping it on the target: 2 × 2900%."),
			},
			// Minato & Sasuke Shippuden
			new Bond {
				a = MN, b = SS,
				name = new Text("Pararrayos", "Lightning Rods"),
				halfA = new Text(
					"El remate de la Kusanagi de Sasuke escribe 3 de tus sellos en todo lo que toca.",
					"Sasuke's Kusanagi finisher writes 3 of your seals on everything it hits."),
				halfB = new Text(
					"Tu corriente (Kusanagi, Chidori) a 15 m de un kunai de Minato salta del kunai al enemigo más cercano (150 %).",
					"Your lightning (Kusanagi, Chidori) within 15 m of Minato's kunai arcs from it to the nearest enemy (150%)."),
				comboName = new Text("Jaula de rayos",
					"Lightning Cage"),
				combo = new Text(
					"8 kunai en anillo; Sasuke clava el Chidori y la valla de rayos descarga mientras Minato corta de kunai en kunai; Kirin remata: 2 × 2500 %.",
					"8 kunai in a ring; Sasuke drives in his Chidori and the fence discharges while Minato slashes kunai to kunai; Kirin ends it: 2 × 2500%."),
			},
			// Minato & Sasuke Taka
			new Bond {
				a = MN, b = TK,
				name = new Text("Marcas compartidas",
					"Shared Marks"),
				halfA = new Text(
					"Lo que marca el Sharingan de Taka cuenta como marca del Hiraishin.",
					"Whatever Taka's Sharingan marks counts as a Hiraishin mark."),
				halfB = new Text(
					"Los sellos de Minato cuentan como marca de tu Sharingan: atraen tu Amaterasu y tus jutsus hacen +20 %.",
					"Minato's seals count as your Sharingan mark: they draw your Amaterasu and your jutsu deal +20%."),
				comboName = new Text("Kunai negro",
					"Black Kunai"),
				combo = new Text(
					"Amaterasu prende el kunai de Minato; Senkō en estrella con Taka cortando detrás y un pilar de llamas negras: 2 × 2500 %.",
					"Amaterasu ignites Minato's kunai; a star of Senkō with Taka slashing behind and a pillar of black flames: 2 × 2500%."),
			},
			// Naruto Six Paths & Sasuke Rinnegan
			new Bond {
				a = N6, b = SR,
				name = new Text("Sol y Luna", "Sun and Moon"),
				halfA = new Text(
					"Cada golpe del Susanoo de Sasuke que acierta te da +1 chakra de bijū.",
					"Each blow of Sasuke's Susanoo that lands gives you +1 tailed beast chakra."),
				halfB = new Text(
					"Cada ráfaga de tres Gudōdama de Naruto te da +1 Manifestación.",
					"Each volley of three of Naruto's Truth-Seeking Orbs gives you +1 Manifestation."),
				comboName = new Text("Indra y Ashura",
					"Indra and Ashura"),
				combo = new Text(
					"Se alzan el avatar de Kurama y el Susanoo de Indra y disparan a la vez: la flecha de Indra (600 %) y los dos Rasen-Shuriken de Ashura (200 % cada uno, luego trituran 5 × 40 %) llegan juntos y estallan: 2 × 2500 % en 16 m.",
					"Kurama's avatar and Indra's Susanoo rise and strike at once: Indra's Arrow (600%) and Ashura's two Rasen-Shuriken (200% each, then grinding 5 × 40%) land together and burst: 2 × 2500% in 16 m."),
			},
			// Sixpaths & Naruto Shippuden
			new Bond {
				a = N6, b = NS,
				name = new Text("El mismo camino ninja",
					"The Same Ninja Way"),
				halfA = new Text(
					"Cada clon de sombra del Naruto joven que se deshace a 60 m te da +2 chakra de bijū.",
					"Each of young Naruto's shadow clones dispelled within 60 m gives you +2 tailed beast chakra."),
				halfB = new Text(
					"Cuando el Naruto de los Seis Caminos lanza sus nueve Rasen-Shuriken, tus clones libres a 40 m de él embisten con su Rasengan.",
					"When Six Paths Naruto throws his nine Rasen-Shuriken, your free clones within 40 m of him charge in with their Rasengan."),
				comboName = new Text("Las nueve bestias",
					"The Nine Beasts"),
				combo = new Text(
					"Ocho clones y Naruto saltan a por los nueve Rasen-Shuriken de las bestias con cola y caen con ellos uno tras otro (150 % + 90 % cada uno); el último, el de Kurama: 2 × 2500 %.",
					"Eight clones and Naruto leap for the nine tailed beasts' Rasen-Shuriken and dive with them one after another (150% + 90% each); the last one, Kurama's: 2 × 2500%."),
			},
			// Sixpaths & Naruto Sage
			new Bond {
				a = N6, b = SG,
				name = new Text("Arte Sabio de los Seis Caminos",
					"Six Paths Sage Art"),
				halfA = new Text(
					"Los golpes del Kumite de la Rana del Sage cuentan la mitad para tus Gudōdama.",
					"The Sage's Frog Kumite hits count half toward your Truth-Seeking Orbs."),
				halfB = new Text(
					"Cada Gudōdama de Naruto que acierta te da medio punto de energía natural.",
					"Each of Naruto's Truth-Seeking Orbs that lands gives you half a point of natural energy."),
				comboName = new Text("Kumite de Kurama",
					"Kurama's Kumite"),
				combo = new Text(
					"El Sage carga a Naruto de energía natural y lanza su Kumite de la Rana; tras cada golpe suyo (3 × 300 %) cae en el mismo sitio una mano gigante del chakra de Kurama (3 × 300 %). Para el último, las dos manos se juntan y caen como un martillo: 2 × 2500 %.",
					"The Sage fills Naruto with natural energy and throws his Frog Kumite; behind each of his blows (3 × 300%) a giant hand of Kurama's chakra comes down on the same spot (3 × 300%). For the last, both hands join and fall as one hammer: 2 × 2500%."),
			},
			// Sixpaths & Sasuke Shippuden
			new Bond {
				a = N6, b = SS,
				name = new Text("Rivales", "Rivals"),
				halfA = new Text(
					"El remate de la Kusanagi de Sasuke lanza una ráfaga de tus Gudōdama.",
					"Sasuke's Kusanagi finisher launches a volley of your Truth-Seeking Orbs."),
				halfB = new Text(
					"Los Rasen-Shuriken de Naruto avivan tu fuego: cada golpe suyo a un enemigo que arde te da calor.",
					"Naruto's Rasen-Shuriken fan your fire: each of their hits on a burning enemy gives you heat."),
				comboName = new Text("Viento y fuego", "Wind and Fire"),
				combo = new Text(
					"El Rasen-Shuriken de Naruto abre un vórtice que atrae todo y la bola de fuego de Sasuke lo convierte en un torbellino de llamas (golpes de 90 %, quema), que revienta: 2 × 2500 %.",
					"Naruto's Rasen-Shuriken opens a vortex that pulls everything in and Sasuke's fireball turns it into a whirl of flames (90% hits, burning), which blows apart: 2 × 2500%."),
			},
			// Sixpaths & Sasuke Taka
			new Bond {
				a = N6, b = TK,
				name = new Text("Luz y oscuridad", "Light and Darkness"),
				halfA = new Text(
					"Tus Gudōdama hacen crítico siempre a los marcados por el Sharingan de Taka.",
					"Your Truth-Seeking Orbs always crit enemies marked by Taka's Sharingan."),
				halfB = new Text(
					"Los Rasen-Shuriken de Naruto avivan tus llamas: cada golpe suyo a un enemigo que arde con ellas les suma intensidad como uno tuyo.",
					"Naruto's Rasen-Shuriken fan your flames: each of their hits on an enemy burning with them adds intensity like a hit of yours."),
				comboName = new Text("Eclipse", "Eclipse"),
				combo = new Text(
					"Naruto se alza como un sol y sus nueve Gudōdama, prendidas con Amaterasu, cierran un anillo de fuego negro que lo arrastra todo al centro (6 × 180 %) hasta formar un sol negro que estalla: 2 × 2500 %.",
					"Naruto rises like a sun and his nine Truth-Seeking Orbs, set ablaze by Amaterasu, close a ring of black fire that drags everything to the middle (6 × 180%) into a black sun that bursts: 2 × 2500%."),
			},
			// Six Paths & Minato
			new Bond {
				a = MN, b = N6,
				name = new Text("Las dos mitades de Kurama",
					"Kurama's Two Halves"),
				halfA = new Text(
					"Cada Gudōdama de Naruto escribe uno de tus sellos en lo que golpea.",
					"Each of Naruto's Truth-Seeking Orbs writes one of your seals on what it hits."),
				halfB = new Text(
					"Cada llegada de Minato por Hiraishin junto a un enemigo lanza contra él una ráfaga de tus Gudōdama (una por segundo).",
					"Each time Minato flashes to an enemy by Hiraishin, a volley of your Truth-Seeking Orbs flies at it (one per second)."),
				comboName = new Text("Yin y Yang", "Yin and Yang"),
				combo = new Text(
					"Cada uno forma su mitad de Kurama: Naruto un Rasen-Shuriken dorado, Minato uno oscuro. Minato aparece con el suyo sobre el objetivo (300 %) mientras Naruto lanza el dorado; giran uno en torno al otro (7 × 90 %) y Minato corta de kunai en kunai (4 × 150 %) hasta que se funden: 2 × 2500 %.",
					"Each forms his half of Kurama: Naruto a gold Rasen-Shuriken, Minato a dark one. Minato flashes over the target with his (300%) as Naruto throws the gold one; they circle each other (7 × 90%) while Minato cuts from kunai to kunai (4 × 150%) until they merge: 2 × 2500%."),
			},
			// Sasuke Rinnegan & Sasuke Shippuden
			new Bond {
				a = SR, b = SS,
				name = new Text("El camino de Sasuke", "Sasuke's Path"),
				halfA = new Text(
					"Cada Kirin del Sasuke joven te da Manifestaciones: 1 + 1 por cada 4 rayos de su tormenta.",
					"Each of young Sasuke's Kirin gives you Manifestations: 1 + 1 per 4 bolts of its storm."),
				halfB = new Text(
					"Lo que arde con el Amaterasu del Sasuke del Rinnegan cuenta como ardiendo para tu calor.",
					"Whatever burns with Rinnegan Sasuke's Amaterasu counts as burning for your heat."),
				comboName = new Text("Chibaku Tensei: Kirin",
					"Chibaku Tensei: Kirin"),
				combo = new Text(
					"El Chibaku Tensei levanta a los enemigos en una esfera de roca bajo la tormenta; cinco rayos (200 %) y el dragón de Kirin la parten, y todo cae: 2 × 2500 %, aturde 2 s.",
					"Chibaku Tensei lifts the enemies in a sphere of rock under the storm; five bolts (200%) and Kirin's dragon break it, and it all comes down: 2 × 2500%, stuns for 2 s."),
			},
			// Sasuke Rinnegan & Sasuke Taka
			new Bond {
				a = SR, b = TK,
				name = new Text("Los ojos de Itachi", "Itachi's Eyes"),
				halfA = new Text(
					"Los golpes de tu Susanoo hacen crítico siempre a los marcados por el Sharingan de Taka.",
					"Your Susanoo's blows always crit enemies marked by Taka's Sharingan."),
				halfB = new Text(
					"El Amaterasu del Sasuke del Rinnegan aviva tus llamas: +10 % de intensidad cada vez que alcanza a un enemigo que arde con ellas.",
					"Rinnegan Sasuke's Amaterasu fans your flames: +10% intensity each time it reaches an enemy burning with them."),
				comboName = new Text("Espada de Kagutsuchi",
					"Kagutsuchi's Blade"),
				combo = new Text(
					"Amaterasu prende la espada del Susanoo: dos tajos que cruzan el objetivo (300 % + 200 % que prende) y estacas de llamas negras bajo lo que quede: 2 × 2500 %.",
					"Amaterasu sets the Susanoo's blade ablaze: two cuts across the target (300% + 200% that ignites) and stakes of black flame under whatever is left: 2 × 2500%."),
			},
			// Sasuke Rinnegan & Naruto Shippuden
			new Bond {
				a = SR, b = NS,
				name = new Text("El lazo que no se rompe",
					"The Unbroken Bond"),
				halfA = new Text(
					"Cada Rasengan de Naruto o de sus clones que acierta te da +1 Manifestación (una cada 0,5 s).",
					"Each Rasengan of Naruto's or his clones' that lands gives you +1 Manifestation (one every 0.5 s)."),
				halfB = new Text(
					"Cuando Sasuke lanza el Chibaku Tensei, tus clones libres a 30 m embisten la esfera con su Rasengan.",
					"When Sasuke casts Chibaku Tensei, your free clones within 30 m charge the sphere with their Rasengan."),
				comboName = new Text("Relevo de sombras",
					"Shadow Relay"),
				combo = new Text(
					"Dos clones embisten con su Rasengan (400 % cada uno) mientras otros dos toman posición: uno salta sobre el objetivo y otro lo rodea. Sasuke cambia su sitio y el de Naruto por los de esos clones: Rasengan desde arriba y Chidori negro por la espalda a la vez (5 × 100 % de cada uno) y estalla: 2 × 2500 %.",
					"Two clones charge in with their Rasengan (400% each) while two more take position: one leaps over the target, one runs behind it. Sasuke swaps his place and Naruto's with those clones': Rasengan from above and black Chidori from behind at once (5 × 100% each), then it bursts: 2 × 2500%."),
			},
			// Sasuke Rinnegan & Naruto Sage
			new Bond {
				a = SR, b = SG,
				name = new Text("Sabio y Rinnegan",
					"Sage and Rinnegan"),
				halfA = new Text(
					"Cada Arte Sabio del Sage que acierta te da +2 Manifestaciones.",
					"Each of the Sage's Sage Arts that lands gives you +2 Manifestations."),
				halfB = new Text(
					"Cada enemigo que atrapa el Chibaku Tensei de Sasuke te da +3 puntos de energía natural.",
					"Each enemy Sasuke's Chibaku Tensei catches gives you +3 points of natural energy."),
				comboName = new Text("Rasen-Shuriken: Amenotejikara",
					"Rasen-Shuriken: Amenotejikara"),
				combo = new Text(
					"Sasuke espera entre los enemigos; el Sage lanza el Rasen-Shuriken al cielo y Sasuke cambia su sitio con él: la esfera se abre en medio de todos (7 × 180 %) y él cae desde arriba con el puño del Susanoo: 2 × 2500 %.",
					"Sasuke waits among the enemies; the Sage throws the Rasen-Shuriken into the sky and Sasuke swaps places with it: the sphere opens in their midst (7 × 180%) and he dives from above with the Susanoo's fist: 2 × 2500%."),
			},
			// Minato & Sasuke Rinnegan
			new Bond {
				a = MN, b = SR,
				name = new Text("Espacio-tiempo", "Space-Time"),
				halfA = new Text(
					"Las estacas del Amenotejikara de Sasuke escriben 4 de tus sellos en lo que empalan.",
					"The stakes of Sasuke's Amenotejikara write 4 of your seals on what they impale."),
				halfB = new Text(
					"Cada llegada de Minato por Hiraishin junto a un enemigo te da +1 Manifestación (una por segundo).",
					"Each time Minato flashes to an enemy by Hiraishin gives you +1 Manifestation (one per second)."),
				comboName = new Text("Golpes fuera del tiempo",
					"Blows Out of Time"),
				combo = new Text(
					"Los dos aparecen cuatro veces alrededor del objetivo, uno a cada lado, y se van; cuando ya le dan la espalda caen los ocho golpes (225 % cada uno) y todo estalla: 2 × 2500 %.",
					"Both flash four times around the target, one on either side, and leave; with their backs already turned the eight blows land (225% each) and it all bursts: 2 × 2500%."),
			},
			// Haku & Zabuza
			new Bond {
				a = ZB, b = HK,
				name = new Text("El demonio y su arma",
					"The Demon and His Tool"),
				halfA = new Text(
					"Lo que tiene el frío de Haku cuenta como mojado: tus cortes beben 2 de Hierro.",
					"Whatever Haku has chilled counts as wet: your cuts drink 2 Blood Iron."),
				halfB = new Text(
					"La niebla de Zabuza también te oculta (los enemigos a más de 10 m te pierden), y cada corte suyo a un enemigo con tu frío te da 1 aguja de hielo (una por segundo).",
					"Zabuza's mist hides you too (enemies farther than 10 m lose you), and each of his cuts on an enemy you've chilled gives you 1 ice needle (one per second)."),
				comboName = new Text("Dragón de hielo de la niebla",
					"Hidden Mist Ice Dragon"),
				combo = new Text(
					"Los espejos de Haku se alzan en cúpula alrededor del objetivo y el dragón de agua de Zabuza trepa sobre ella; el sello de Haku lo congela en el cielo y el dragón de hielo cae y estalla (2 × 600 %). Sus esquirlas vuelven de cada espejo como agujas (6 × 100 %) y Zabuza salta desde la niebla con la Kubikiribōchō mientras los espejos revientan: 2 × 2500 %.",
					"Haku's mirrors rise in a dome round the target and Zabuza's water dragon climbs over it; Haku's seal freezes it in the sky and the ice dragon dives and shatters (2 × 600%). Its shards come back out of every mirror as needles (6 × 100%) and Zabuza leaps out of the mist with the Kubikiribōchō as the mirrors burst: 2 × 2500%."),
			},
		};
	}
}
