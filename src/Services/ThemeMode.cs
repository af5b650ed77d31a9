namespace ObreNia.Desktop.Services;

/// <summary>تنظیم ظاهر برنامه: <see cref="System"/> سیستم‌عامل، <see cref="Light"/> روشن، <see cref="Dark"/> تیره.</summary>
public enum ThemeMode { System, Light, Dark }
