/*
 * Holds a fixed table of bilingual help pages keyed by character body name, where each page is an
 * array of Lines that pair a TutorialRow kind with a name and a text. Tip, X and Wall all build
 * their rows through Make, so the rows differ only in kind and wording. Every page ends with the
 * same shared wall-running row. The static initializer fills the table once, and this class only
 * reads it afterwards. Callers use Has to ask whether a body has a page and Of to fetch it,
 * getting null for a body that has none.
 */
using System.Collections.Generic;
using static DravaRio.AllavoBook;

namespace DravaRio
{
    /// <summary>The tips and their forms, per character, as short lines in the Allavo book's pages (no forms tree).</summary>
    public static class AllavoTutorialBook
    {
        /// <summary>
        /// One row of a page: the three helpers below set its kind to Tip, Form or Wall, and both
        /// name and text carry a Spanish and an English string.
        /// </summary>
        public class Line
        {
            public TutorialRow kind;
            /// <summary>
            /// The row's heading, built from the Spanish string first and the English second, the
            /// same order as text.
            /// </summary>
            public Text name;
            public Text text;
        }

        /// <summary>
        /// A character's page; each Page is created once in the table below and shared by every
        /// caller of Of.
        /// </summary>
        public class Page
        {
            /// <summary>
            /// Rows in the order they are written in the initializer; every page in the table has
            /// at least one Tip, then exactly one X row, then Wall() last.
            /// </summary>
            public Line[] lines;
            public int revision = 1;   // bump when the text changes: saves point at the version they had opened
        }

        /// <summary>
        /// Keys are exact body-name strings under the default comparer, so lookups are
        /// case-sensitive and a spelling that differs by one letter simply has no page. The entries
        /// use the indexer form, so a repeated key would quietly replace the earlier page instead
        /// of throwing at type initialization. Every Tip and X call passes Spanish name, English
        /// name, Spanish text and English text in that order. Only one entry sets revision, to 2;
        /// the others keep the default of 1, so editing a page's wording means raising its revision
        /// by hand.
        /// </summary>
        private static readonly Dictionary<string, Page> pages = new Dictionary<string, Page>
        {
            ["NarutoShippudenBody"] = new Page { lines = new[]
            {
                Tip("Clones", "Clones", "El remate del combo deja un clon. Los que caen te dan experiencia: tu próximo Rasengan pega más (el ×N junto a la mira).", "The combo's finisher leaves a clone. Those that fall give you experience: your next Rasengan hits harder (the ×N by the crosshair)."),
                Tip("Rasen-Shuriken", "Rasen-Shuriken", "Te empuja hacia atrás y cuesta algo de vida: úsalo con calma.", "It throws you back and costs some health: use it with care."),
                X("Cuatro Colas", "Four-Tails", "Recibir daño y matar llenan el chakra de Kurama. X te transforma, pero cuesta tus clones.", "Taking damage and killing fill Kurama's chakra. X transforms you, but costs your clones."),
                Wall(),
            }},
            ["NarutoSageBody"] = new Page { lines = new[]
            {
                Tip("Relevo de clones", "Clone relay", "Gasta tus tres cargas sin miedo: al gastar la última, un clon oculto te las devuelve todas. Pelear lo trae antes; quedarte quieto también te da cargas.", "Spend your three charges freely: once the last is gone, a hidden clone hands you all three back. Fighting brings it sooner; keeping still gathers charges too."),
                Tip("Artes Sabias", "Sage Arts", "Púlsalas para usarlas al momento, o mantenlas para echarles cargas: más grandes y alcanzan a más enemigos.", "Tap one to use it at once, or hold it to pour charges in: bigger, and it catches more enemies."),
                Tip("Meteoro", "Meteor", "Catapulta de Clones y luego Rasengan Gigante apuntando hacia abajo: un meteoro sobre la multitud.", "Clone Catapult, then Big Ball Rasengan aimed down: a meteor onto the crowd."),
                X("Seis Colas", "Six-Tails", "Pelear llena la furia; desde un cuarto, X te transforma. Si se agota, se rompe el Modo Sabio.", "Fighting fills the fury; from a quarter, X transforms you. If it runs out, Sage Mode breaks."),
                Wall(),
            }},
            ["SasukeShippudenBody"] = new Page { lines = new[]
            {
                Tip("Calor", "Heat", "Golpear lo que arde calienta el cielo (el número junto a la mira). Kirin gasta todo el calor: más ancho y con más rayos.", "Hitting what burns heats the sky (the number by the crosshair). Kirin spends all the heat: wider, with more bolts."),
                Tip("Bucle", "The loop", "Katon al grupo, Chidori y corta, y después Kirin.", "Katon on the group, Chidori in and cut, then Kirin."),
                X("Sello Maldito", "Cursed Seal", "Tus jutsu y muertes llenan el sello. X despierta su segundo estado y te permite volar.", "Your jutsu and kills fill the seal. X wakes its second state and lets you fly."),
                Wall(),
            }},
            ["SasukeMangekyouBody"] = new Page { lines = new[]
            {
                Tip("Esquiva perfecta", "Perfect dodge", "Usa Shunshin justo cuando te iban a golpear: recuperas la carga y tu próximo golpe es crítico seguro.", "Use Shunshin right as a hit would land: you get the charge back and your next hit is a sure crit."),
                Tip("Marcas y llamas", "Marks and flames", "Cada enemigo herido queda marcado. Amaterasu quema al de la mira y a los marcados a la vista; las llamas saltan al siguiente.", "Every enemy you hurt is marked. Amaterasu burns the one at your crosshair and the marked ones in sight; the flames leap on."),
                Tip("Chidori-to", "Chidori-to", "Mantén pulsado el Chidori para desenvainar la espada: corta a todos los que cruza.", "Hold Chidori to draw the blade: it cuts through everything."),
                X("Mangekyō", "Mangekyo", "Golpes precisos, esquivas perfectas y muertes lo llenan. Ciérralo con X antes de que se consuma.", "Precise hits, perfect dodges and kills fill it. Close it with X before it burns out."),
                Wall(),
            }},
            ["MinatoBody"] = new Page { lines = new[]
            {
                Tip("Marcas", "Marks", "Cada golpe marca al enemigo. Llegar a él por Hiraishin cobra todas las marcas: un corte por cada una.", "Every blow marks the enemy. Arriving by Hiraishin cashes in every mark: one cut each."),
                Tip("Hiraishin", "Hiraishin", "Apunta a un kunai o a un enemigo marcado y la misma tecla te lleva allí. Púlsala con el kunai aún en el aire para cogerlo.", "Aim at a kunai or a marked enemy and the same key takes you there. Press it while the kunai still flies to catch it."),
                X("Modo Chakra", "Chakra Mode", "Llegadas, cortes y muertes llenan el chakra de Kurama. X lo activa.", "Arrivals, cuts and kills fill Kurama's chakra. X takes it on."),
                Wall(),
            }},
            ["NarutoSixPathsBody"] = new Page { lines = new[]
            {
                Tip("Orbes", "Orbs", "Tus golpes disparan Orbes Buscaverdades que persiguen enemigos; cada uno que acierta refuerza los siguientes y tu especial (el ×N).", "Your hits shoot Truth-Seeking Orbs that home on enemies; each one that lands strengthens the next ones and your special (the ×N)."),
                Tip("Volar", "Flight", "Mantén Saltar en el aire para volar.", "Hold Jump in the air to fly."),
                Tip("Rasen-Shuriken", "Rasen-Shuriken", "Se queda girando donde cae y arrastra a todos: lánzalo a la multitud y remata con tu especial.", "It stays grinding where it lands, pulling everyone in: throw it into a crowd, then your special on top."),
                X("Ogi", "Ogi", "Pelear lo llena; desde el 50 %, el avatar de Kurama lanza dos Rasen-Shuriken gigantes. Cuanto más lleno, más fuerte.", "Fighting fills it; from 50%, Kurama's avatar throws two giant Rasen-Shuriken. The fuller, the harder."),
                Wall(),
            }},
            ["SasukeRinneganBody"] = new Page { lines = new[]
            {
                Tip("Susanoo latente", "Latent Susanoo", "Tus golpes llenan los seis tomoe; con seis, el Susanoo golpea solo donde peleas, más fuerte cada vez (el ×N).", "Your hits fill the six tomoe; at six, the Susanoo strikes where you fight by itself, stronger every time (the ×N)."),
                Tip("Amenotejikara", "Amenotejikara", "Cámbiate con un enemigo para meterlo en tu pelea, o para salir de una.", "Swap with an enemy to drop it into your fight, or to get out of one."),
                Tip("Chibaku Tensei", "Chibaku Tensei", "Golpea a los enemigos atrapados y vuelve a pulsarlo para aplastar la esfera.", "Strike the trapped enemies, then press it again to crush the sphere."),
                X("Ogi", "Ogi", "Pelear lo llena; desde el 50 %, la Flecha de Indra. Dispárala a tu propio Chibaku Tensei.", "Fighting fills it; from 50%, Indra's Arrow. Shoot it into your own Chibaku Tensei."),
                Wall(),
            }},
            ["HakuBody"] = new Page { lines = new[]
            {
                Tip("Agujas de hielo", "Ice needles", "Cada golpe deja una aguja de hielo a tu alrededor. El Sensatsu Suishō las suelta todas sobre el objetivo.", "Every hit leaves an ice needle round you. The Sensatsu Suisho lets them all go on the target."),
                Tip("Espejos", "Mirrors", "Pon espejos con la utilidad y pulsa Interactuar junto a uno para entrar: intocable, y cada ataque sale por todos. La utilidad te pasa a otro.", "Set mirrors with your utility, then press Interact by one to go in: untouchable, and every attack comes out of all of them. Your utility passes you to another."),
                X("Makyō Hyōshō", "Makyo Hyosho", "Con 3 espejos cerca, X levanta la cúpula de espejos sobre tu objetivo. Ataca sus espejos, o entra y danza.", "With 3 mirrors near, X raises the dome of mirrors round your target. Strike its mirrors, or go in and dance."),
                Wall(),
            }},
            ["ZabuzaBody"] = new Page { lines = new[]
            {
                Tip("Niebla", "Mist", "Tu dragón y la Kirigakure dejan niebla. Dentro, los enemigos lejanos te pierden y tu primer corte a cada uno es crítico seguro.", "Your dragon and the Kirigakure leave mist. Inside it, far enemies lose you and your first cut on each is a sure crit."),
                Tip("Hierro de Sangre", "Blood Iron", "Cada corte de la Kubikiribōchō lo bebe (doble en enemigos mojados). La Decapitación lo gasta todo.", "Every cut of the Kubikiribocho drinks it (twice from wet enemies). The Decapitation spends it all."),
                X("Demonio", "Demon", "X despierta al demonio: más rápido, imparable, bebes vida y pegas más cuanto más cerca estés de la muerte.", "X awakens the demon: faster, unstoppable, drinking life, and stronger the closer you are to death."),
                Wall(),
            }},
            ["KabutoBody"] = new Page { lines = new[]
            {
                Tip("Sacrificios", "Sacrifices", "Cada enemigo que muere cerca de ti, lo mate quien lo mate, es un Sacrificio. El Edo Tensei los gasta todos: tus reanimados salen más fuertes.", "Every enemy that dies near you, whoever kills it, is a Sacrifice. The Edo Tensei spends them all: your reanimated come out stronger."),
                Tip("Marcas", "Marks", "Lo que muerden tus serpientes de la M1 queda marcado: tus guardias y reanimados van a por ello primero y le pegan más.", "What your M1 snakes bite is marked: your guards and reanimated go for it first and hit it harder."),
                Tip("Trampas", "Traps", "Las serpientes ocultas se pegan a suelos, paredes y techos y muerden solas: siémbralas antes de la pelea.", "Hidden snakes stick to floors, walls and ceilings and bite by themselves: plant them before the fight."),
                X("Modo serpiente", "Snake form", "Tus jutsu y las muertes (también las de tus invocaciones) llenan la barra; desde un cuarto, X. Cada golpe da energía de Ryūchi, que gasta el Hakugeki.", "Your jutsu and kills (your summons' too) fill the gauge; from a quarter, X. Every blow gives Ryuchi's energy, which Hakugeki spends."),
                Wall(),
            }},
            ["MadaraBody"] = new Page { revision = 2, lines = new[]
            {
                Tip("Danza", "Dance", "Cada golpe te da Danza, que se mantiene mientras sigas peleando. Parar golpes con el Uchiha Gaeshi también da. Con 20, el Tengai Shinsei la gasta toda en un segundo meteorito. Apunta a un enemigo y el meteorito lo persigue, aunque vuele.", "Every hit gives you Dance, kept while you keep fighting. Blocking with Uchiha Gaeshi gives it too. With 20, Tengai Shinsei spends it all on a second meteor. Aim at an enemy and the meteor follows it, even in the air."),
                Tip("Katon", "Katon", "Mantén el Katon para seguir soplando más muros de fuego hacia donde apuntes.", "Hold Katon to keep blowing more walls of fire where you aim."),
                Tip("Uchiha Gaeshi", "Uchiha Gaeshi", "Para todo lo que viene de frente y devuelve los disparos multiplicados; al bajar el abanico, un vendaval.", "It stops everything from the front and turns shots back multiplied; lowering the fan throws a gust."),
                X("Rinnegan / Susanoo", "Rinnegan / Susanoo", "La Danza llena su barra; desde un quinto, X despierta el Rinnegan: madera, el Gōryūka y el Dragón de Madera, que persigue a su presa. Con maestría alta eres el Susanoo Perfecto, y su utilidad lo lanza a volar.", "Dance fills its gauge; from a fifth, X awakens the Rinnegan: wood, the Goryuka and the Wood Dragon, which chases its prey. With high mastery you become the Perfect Susanoo, and its utility launches it into flight."),
                Wall(),
            }},
            ["HashiramaBody"] = new Page { lines = new[]
            {
                Tip("Vitalidad Senju", "Senju vitality", "Cada golpe te cura. Lo que te sobre de vida se vuelve Savia, y tu especial la gasta toda: un bosque mayor y más fuerte.", "Every hit heals you. Healing past full becomes Sap, and your special spends it all: a bigger, stronger forest."),
                Tip("Árbol catapulta", "Catapult Tree", "Te lanza hacia donde apuntes y estalla atando a todos al caer: entra o sal de la pelea con él.", "It flings you where you aim and bursts, binding everyone where you land: get into or out of a fight with it."),
                Tip("Madera", "Wood", "Tus golpes hacen brotar raíces de paredes, techos y suelo, y árboles bajo el enemigo de la mira, aunque esté lejos o volando.", "Your blows make roots burst from walls, ceilings and floor, and trees under the enemy at your crosshair, even far away or flying."),
                X("Modo Sabio", "Sage Mode", "Tus golpes llenan la barra; desde un cuarto, X: espadas, torii y cúpula de madera. Con maestría alta, el Gólem de Madera.", "Your hits fill the gauge; from a quarter, X: swords, torii and the wood dome. With high mastery, the Wood Golem."),
                Wall(),
            }},
        };

        /// <summary>
        /// A plain tip row, marked with TutorialRow.Tip.
        /// </summary>
        private static Line Tip(string nameEs, string nameEn, string textEs, string textEn) => Make(TutorialRow.Tip, nameEs, nameEn, textEs, textEn);
        /// <summary>
        /// The transformation row, marked with TutorialRow.Form rather than a kind of its own name;
        /// each page uses it once, just before Wall().
        /// </summary>
        private static Line X(string nameEs, string nameEn, string textEs, string textEn) => Make(TutorialRow.Form, nameEs, nameEn, textEs, textEn);
        /// <summary>
        /// All three helpers end here, so the Spanish-then-English order is set once for both Text
        /// values; a caller that swaps its arguments would put each string under the other
        /// language.
        /// </summary>
        private static Line Make(TutorialRow kind, string nameEs, string nameEn, string textEs, string textEn) => new Line { kind = kind, name = new Text(nameEs, nameEn), text = new Text(textEs, textEn) };
        /// <summary>
        /// Builds a new Line on each call, so every page holds its own copy with identical wording;
        /// editing this text changes the wall row of every page at once, yet raises no page's
        /// revision.
        /// </summary>
        private static Line Wall() => Make(TutorialRow.Wall, "Escalar paredes", "Wall running", "Mantén Saltar contra una pared para correr por ella: sube, baja o ve de lado.", "Hold Jump against a wall to run on it: climb, go down or run along it.");

        /// <summary>
        /// True only for the exact keys in the table; a null name makes ContainsKey throw
        /// ArgumentNullException rather than return false.
        /// </summary>
        public static bool Has(string character) => pages.ContainsKey(character);
        /// <summary>
        /// Returns the shared Page itself, so a caller that writes to lines or revision changes the
        /// table for everyone; a missing key gives null and a null key throws, as with Has.
        /// </summary>
        public static Page Of(string character) => pages.TryGetValue(character, out var page) ? page : null;
    }
}
