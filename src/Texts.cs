/*
 * Serves English and Spanish names, subtexts and descriptions for the mod's weapons, charms and
 * supers, plus three mausoleum titles, by intercepting Localization.Find and
 * Localization.Translate. The static constructor fills table with the text and templateKey with a
 * vanilla key to copy the layout from. A patched lookup for a key in table skips the vanilla
 * search and returns an element that Element builds once from its template and caches. Null keys
 * and keys not in table go to the vanilla methods unchanged.
 */
using System.Collections.Generic;
using HarmonyLib;

namespace CupheadArsenal
{
    /// <summary>
    /// Name, subtext and description of the content out of range. The vanilla translation
    /// sheets are fixed size; out of range ids index past the end.
    /// </summary>
    public static class Texts
    {
        /// <summary>
        /// Only these two languages are written; every other language gets the English text.
        /// </summary>
        private struct Entry { public string En, Es; public Entry(string en, string es) { En = en; Es = es; } }
        private static readonly Dictionary<string, Entry> table;
        /// <summary>The vanilla key whose element serves as the layout for each of this mod's keys.</summary>
        private static readonly Dictionary<string, string> templateKey;
        /// <summary>
        /// Built elements by key. Each element carries all twelve languages at once, so the cache
        /// does not depend on the language active when an element was built.
        /// </summary>
        private static readonly Dictionary<string, TranslationElement> cache = new Dictionary<string, TranslationElement>();

        /// <summary>
        /// The key is the id's integer value, an underscore and the field. An id with integer value
        /// N and the name field gives N_name, with template level_weapon_peashot_name for a weapon.
        /// A repeated key overwrites the earlier entry.
        /// </summary>
        private static void Add(object id, string field, string template, string en, string es)
        {
            string key = System.Convert.ToInt32(id) + "_" + field;
            table[key] = new Entry(en, es);
            templateKey[key] = template + "_" + field;
        }

        static Texts()
        {
            table = new Dictionary<string, Entry>();
            templateKey = new Dictionary<string, string>();

            // Registers the name, subtext and description of one item, all with the same template
            // prefix.
            void Item(object id, string tpl, string enName, string esName, string enSub, string esSub, string enDesc, string esDesc)
            {
                Add(id, "name", tpl, enName, esName);
                Add(id, "subtext", tpl, enSub, esSub);
                Add(id, "description", tpl, enDesc, esDesc);
            }
            // Title keys are used as given and all copy the vanilla Mausoleum_1 element, with no
            // field suffix.
            void Title(string key, string en, string es)
            {
                table[key] = new Entry(en, es);
                templateKey[key] = "Mausoleum_1";
            }

            // Each group copies the layout of one vanilla element of its own kind: weapons use the
            // peashot, charms charm_health_up_1 and supers level_super_beam.
            Item(ArsenalIds.Boomerang, "level_weapon_peashot", "Boomerang", "Bumerán", "EX: Whirlwind Rang", "EX: Bumerán Remolino", "Curves out and back to your hand, hitting on the way out and the way home.", "Sale en curva y vuelve a tu mano, golpeando a la ida y a la vuelta.");
            Item(ArsenalIds.Flame, "level_weapon_peashot", "Flamethrower", "Lanzallamas", "EX: Sunny", "EX: Solecito", "Scorching damage, but only up close.", "Daño abrasador, pero solo de cerca.");
            Item(ArsenalIds.Ink, "level_weapon_peashot", "Ink Ray", "Rayo de Tinta", "EX: Ink Flood", "EX: Torrente de Tinta", "Pierces every foe in its path, a little weaker with each one.", "Atraviesa a todos los enemigos en su camino, un poco más débil con cada uno.");
            Item(ArsenalIds.Cork, "level_weapon_peashot", "Cork Missiles", "Misiles de Corcho", "EX: Champagne Pop", "EX: Descorche", "Corks that bounce up to four times in any direction.", "Corchos que rebotan hasta cuatro veces en cualquier dirección.");
            Item(ArsenalIds.Orb, "level_weapon_peashot", "Tracker Orb", "Orbe Rastreador", "EX: Violet Comet", "EX: Cometa Violeta", "Leaves an orb in the air that zaps the nearest foe.", "Deja un orbe en el aire que fulmina al enemigo más cercano.");
            Item(ArsenalIds.Vampire, "charm_health_up_1", "Vampire Fang", "Colmillo Vampiro", "Life Drinker", "Bebedor de Vida", "Every 50 hits restores 1 HP.", "Cada 50 golpes recuperas 1 HP.");
            Item(ArsenalIds.Berserker, "charm_health_up_1", "Berserker Skull", "Calavera Berserker", "Last Stand", "Última Resistencia", "A tenth more damage at 2 HP, a quarter more at 1 HP.", "Un décimo más de daño con 2 HP y un cuarto más con 1 HP.");
            Item(ArsenalIds.AltEx, "charm_health_up_1", "Wild Card", "Comodín", "EX Remix", "EX Remix", "Every weapon gets a brand new EX move.", "Cada arma tiene un movimiento EX totalmente nuevo.");
            Item(ArsenalIds.Horseshoe, "charm_health_up_1", "Lucky Horseshoe", "Herradura de la Suerte", "Double Parry", "Parry Doble", "One parry in four gives two cards.", "Uno de cada cuatro parrys da dos cartas.");
            Item(ArsenalIds.Devil, "charm_health_up_1", "Devil's Contract", "Contrato del Diablo", "All or Nothing", "Todo o Nada", "Start with 1 HP, but deal double damage.", "Empiezas con 1 HP, pero haces el doble de daño.");
            Item(ArsenalIds.Quake, "level_super_beam", "Super Art IV: Earthquake", "Súper Arte IV: Terremoto", "Ground Slam", "Golpe al Suelo", "Slam the ground and shake the whole screen! Hurts every foe on the ground.", "¡Golpea el suelo y sacude toda la pantalla! Daña a todos los enemigos que estén en el suelo.");
            Item(ArsenalIds.Storm, "level_super_beam", "Super Art V: Ink Storm", "Súper Arte V: Tormenta de Tinta", "Raining Shots", "Lluvia de Disparos", "An ink cloud rains your current weapon's shots from the sky.", "Una nube de tinta hace llover los disparos de tu arma desde el cielo.");
            Item(ArsenalIds.Summon, "level_super_beam", "Super Art VI: Summon", "Súper Arte VI: Invocación", "Brotherly Help", "Ayuda Fraternal", "Call for help! A partner fights by your side until knocked out.", "¡Pide ayuda! Un compañero pelea a tu lado hasta que lo derriben.");
            Title(ModMausoleums.TitleKey(ArsenalIds.Quake), "Mausoleum IV", "Mausoleo IV");
            Title(ModMausoleums.TitleKey(ArsenalIds.Storm), "Mausoleum V", "Mausoleo V");
            Title(ModMausoleums.TitleKey(ArsenalIds.Summon), "Mausoleum VI", "Mausoleo VI");
        }

        /// <summary>
        /// True for either Spanish variant. Get checks it on every call, so a language switch takes
        /// effect without rebuilding anything.
        /// </summary>
        public static bool Spanish
        {
            get { return Localization.language == Localization.Languages.SpanishSpain || Localization.language == Localization.Languages.SpanishAmerica; }
        }

        /// <summary>
        /// Returns null for a key the mod does not own, so callers can tell it apart from an empty
        /// text.
        /// </summary>
        public static string Get(string key)
        {
            Entry e;
            if (!table.TryGetValue(key, out e)) return null;
            return Spanish ? e.Es : e.En;
        }

        public static bool Has(string key) { return table.ContainsKey(key); }

        /// <summary>A translation element for a key this mod owns, in every language.</summary>
        public static TranslationElement Element(string key)
        {
            TranslationElement cached;
            if (cache.TryGetValue(key, out cached)) return cached;
            Entry e;
            if (!table.TryGetValue(key, out e)) return null;
            // templateKey has an entry for every key in table, because Add and Title always fill
            // both together.
            TranslationElement template = FindVanilla(templateKey[key]);
            cached = new TranslationElement(key, 0, 0);
            Localization.Translation[] src = template != null ? template.translations : null;
            // Twelve slots, one per Languages value by index; slot i is cast to Languages to
            // choose Spanish or English text.
            cached.translations = new Localization.Translation[12];
            for (int i = 0; i < 12; i++)
            {
                // With no template, or a template that has fewer than twelve translations, a slot
                // starts from a new Translation and gets a fresh font object.
                Localization.Translation t = (src != null && i < src.Length) ? src[i] : new Localization.Translation();
                if (t.fonts == null) t.fonts = new Localization.CategoryLanguageFont();
                // the image key is the sprite when one is named: clearing the text does not
                // clear it, and Translate draws the sprite with no size of its own
                t.hasImage = false; t.image = null; t.spriteAtlasName = null; t.spriteAtlasImageName = null;
                Localization.Languages lang = (Localization.Languages)i;
                t.text = (lang == Localization.Languages.SpanishSpain || lang == Localization.Languages.SpanishAmerica) ? e.Es : e.En;
                cached.translations[i] = t;
            }
            // The character-specific variants are cleared, so only the per-language translations
            // set above remain.
            cached.translationsCuphead = null;
            cached.translationsMugman = null;
            cached.enabled = true;
            // The category comes from the template when one is found; otherwise it keeps the
            // constructor's value.
            if (template != null) cached.category = template.category;
            cache[key] = cached;
            return cached;
        }

        /// <summary>
        /// Scans the Localization instance's private element list in order and returns the first
        /// element with the key, or null. Element calls it only on a cache miss.
        /// </summary>
        private static TranslationElement FindVanilla(string key)
        {
            List<TranslationElement> elements = Traverse.Create(Localization.Instance).Field("m_TranslationElements").GetValue<List<TranslationElement>>();
            foreach (TranslationElement element in elements)
                if (element.key == key) return element;
            return null;
        }
    }

    [HarmonyPatch(typeof(Localization), "Find", new[] { typeof(string) })]
    static class LocalizationFindPatch
    {
        // Answers Find for the mod's keys and returns false, so the vanilla search never runs for
        // them.
        static bool Prefix(string key, ref TranslationElement __result)
        {
            if (key == null || !Texts.Has(key)) return true;
            __result = Texts.Element(key);
            return false;
        }
    }

    [HarmonyPatch(typeof(Localization), "Translate", new[] { typeof(string) })]
    static class LocalizationTranslatePatch
    {
        // Returns the translation property of the mod's element, so Translate uses the same cached
        // element that Find hands out.
        static bool Prefix(string key, ref Localization.Translation __result)
        {
            if (key == null || !Texts.Has(key)) return true;
            __result = Texts.Element(key).translation;
            return false;
        }
    }
}
