/*
 * Checks that the chosen interface language persists between starts and that every translation
 * table covers all English keys.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;

public class LanguageTests {
  [Fact]
  public void SavedLanguageIsReadAtStartupAndUnknownCodesAreIgnored() {
    var before = FolioText.InitialLanguage();
    try {
      FolioText.SaveLanguage("fr");
      Assert.Equal("fr", FolioText.InitialLanguage());
      FolioText.SaveLanguage("xx");
      // An unknown code is not stored, so the earlier choice stays. The finally block restores the
      // setting that was there before the test.
      Assert.Equal("fr", FolioText.InitialLanguage());
    } finally { FolioText.SaveLanguage(before); }
  }

  [Fact]
  public void EveryLanguageHasEveryEnglishKey() {
    // Data is private, so it is read by reflection.
    var data = (Dictionary<string, Dictionary<string, string>>)typeof(FolioText).GetField("Data", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
    Assert.Equal(FolioText.Codes.OrderBy(c => c), data.Keys.OrderBy(c => c));
    foreach (var code in FolioText.Codes)
      Assert.Empty(data["en"].Keys.Except(data[code].Keys));
  }
}
