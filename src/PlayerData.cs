using System.Collections.Generic;

/// <summary>
/// Plain serializable save record; the arrays are indexed by the selected* fields, so each selected
/// index must stay inside its matching unlocked array.
/// </summary>
[System.Serializable]
class PlayerData
{
    public int saveDataCheck;   // not really needed, just so that I can check if the saved thing even exists, if not then save anyway

    public int savedHighscore;
    public int totalCoins;
    public bool bloom;
    public bool[] unlockedBackgrounds;
    public int selectedBackground;
    public bool[] unlockedLineColors;
    public int selectedLineColor;
    public bool[] unlockedPlayerColors;
    public int selectedPlayerColor;

    // Achievements.
    public List<int> coinsOnEnd = new List<int>();
    public List<int> scoreOnEnd = new List<int>();
    public bool doubleCoinsOnEnd;
    public bool playWithoutItems;
    public bool tripleCloseCall;
    public bool slowDownAfter;
    public bool invincibilityTimeModifier;
    public bool anotherLife;

    /// <summary>
    /// Running totals that only grow across sessions.
    /// </summary>
    public int coinsSpentInShop;
    public int totalTimePlayed;
}
