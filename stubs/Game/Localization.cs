// Plain stand-in for the game's localization (Localization, TranslationElement,
// LocalizationHelper): translation elements by key, one translation per language.
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Localization
{
	public enum Languages
	{
		English, French, Italian, German, SpanishSpain, SpanishAmerica,
		Korean, Russian, Polish, PortugueseBrazil, Japanese, SimplifiedChinese,
	}

	public enum Categories { Default }

	public class CategoryLanguageFont
	{
	}

	public struct Translation
	{
		public string text;
		public bool hasImage;
		public Sprite image;
		public string spriteAtlasName;
		public string spriteAtlasImageName;
		public CategoryLanguageFont fonts;
	}

	public const int LanguageCount = 12;

	public static Languages language = Languages.English;

	private static Localization instance;

	public static Localization Instance
	{
		get
		{
			if (instance == null)
				instance = new Localization();
			return instance;
		}
	}

	private List<TranslationElement> m_TranslationElements = new List<TranslationElement>();

	private Localization()
	{
		BuildStockSheet();
	}

	public static void Reset()
	{
		instance = null;
		language = Languages.English;
	}

	public static TranslationElement Find(string key)
	{
		foreach (TranslationElement e in Instance.m_TranslationElements)
			if (e.key == key)
				return e;
		return null;
	}

	// A missing key reads as the key itself, as an untranslated label would.
	public static Translation Translate(string key)
	{
		TranslationElement e = Find(key);
		if (e == null)
			return new Translation { text = key, fonts = new CategoryLanguageFont() };
		return e.translation;
	}

	// The stock sheet: every item's name, subtext and description, the level titles, the
	// mausoleum titles and the results screen labels.
	private void BuildStockSheet()
	{
		foreach (string n in Enum.GetNames(typeof(Weapon))) AddItem(n);
		foreach (string n in Enum.GetNames(typeof(Charm))) AddItem(n);
		foreach (string n in Enum.GetNames(typeof(Super))) AddItem(n);
		foreach (string n in Enum.GetNames(typeof(Levels))) Add(n, Humanize(n), Humanize(n));
		Add("Mausoleum_1", "Mausoleum I", "Mausoleo I");
		Add("Mausoleum_2", "Mausoleum II", "Mausoleo II");
		Add("Mausoleum_3", "Mausoleum III", "Mausoleo III");
		Add("ResultsMenuTime", "TIME", "TIEMPO");
		Add("ResultsMenuHits", "HP BONUS", "BONUS DE VIDA");
		Add("ResultsMenuParry", "PARRY", "PARRY");
		Add("ResultsMenuSuperMeter", "SUPER METER", "SÚPER MEDIDOR");
		Add("ResultsMenuDifficulty", "SKILL LEVEL", "NIVEL DE HABILIDAD");
		Add("ResultsMenuSpiritStock", "SPIRIT STOCK", "RESERVA DE ESPÍRITU");
		Add("ResultsMenuContinue", "CONTINUE", "CONTINUAR");
	}

	private void AddItem(string name)
	{
		if (name == "None")
			return;
		string h = Humanize(name);
		Add(name + "_name", h, h);
		Add(name + "_subtext", "EX: " + h, "EX: " + h);
		Add(name + "_description", h + ".", h + ".");
	}

	private void Add(string key, string en, string es)
	{
		TranslationElement e = new TranslationElement(key, 0, m_TranslationElements.Count);
		e.translations = new Translation[LanguageCount];
		for (int i = 0; i < LanguageCount; i++)
		{
			bool spanish = i == (int)Languages.SpanishSpain || i == (int)Languages.SpanishAmerica;
			e.translations[i] = new Translation { text = spanish ? es : en, fonts = new CategoryLanguageFont() };
		}
		m_TranslationElements.Add(e);
	}

	// "level_weapon_peashot" -> "Peashot", "charm_health_up_1" -> "Health Up 1".
	private static string Humanize(string name)
	{
		string s = name;
		foreach (string p in new[] { "level_weapon_", "level_super_", "plane_weapon_", "plane_super_", "charm_", "level_" })
			if (s.StartsWith(p)) { s = s.Substring(p.Length); break; }
		StringBuilder b = new StringBuilder();
		foreach (string part in s.Split('_'))
		{
			if (part.Length == 0) continue;
			if (b.Length > 0) b.Append(' ');
			b.Append(char.ToUpperInvariant(part[0])).Append(part.Substring(1));
		}
		return b.ToString();
	}
}

public class TranslationElement
{
	public string key;
	public int id;
	public bool enabled = true;
	public Localization.Categories category;
	public Localization.Translation[] translations;
	public Localization.Translation[] translationsCuphead;
	public Localization.Translation[] translationsMugman;

	public TranslationElement(string key, int depth, int id)
	{
		this.key = key;
		this.id = id;
	}

	// The current language's entry; English stands in where a language has no text.
	public Localization.Translation translation
	{
		get
		{
			int i = (int)Localization.language;
			if (translations != null && i < translations.Length && !string.IsNullOrEmpty(translations[i].text))
				return translations[i];
			if (translations != null && translations.Length > 0)
				return translations[0];
			return new Localization.Translation { text = key };
		}
	}
}

// Puts a key's translation into the text component beside it.
public class LocalizationHelper : MonoBehaviour
{
	public string key;
	public Text textComponent;
	public TMP_Text textMeshProComponent;

	private void Awake()
	{
		if (textComponent == null) textComponent = GetComponent<Text>();
		if (textMeshProComponent == null) textMeshProComponent = GetComponent<TMP_Text>();
		if (!string.IsNullOrEmpty(key))
			ApplyTranslation();
	}

	public void ApplyTranslation()
	{
		string text = Localization.Translate(key).text;
		if (textComponent != null) textComponent.text = text;
		if (textMeshProComponent != null) textMeshProComponent.text = text;
	}
}
