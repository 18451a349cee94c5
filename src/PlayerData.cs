using System;
using System.Text.Json;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The player's money, experience, rating, race count and ads choice, kept in ObscuredPrefs.
/// </summary>
[Serializable]
public class PlayerData
{
    const string Key = "PlayerData";
    static readonly JsonSerializerOptions json = new JsonSerializerOptions { IncludeFields = true };

    public int money;
    public int experience;
    public float rating;
    public int totalRaces;
    public bool useAds;
    // An XP booster counts until this moment.
    public DateTime boosterEnd;

    public static PlayerData Load()
    {
        return JsonSerializer.Deserialize<PlayerData>(ObscuredPrefs.GetString(Key, "{}"), json);
    }

    public void SavePlayerData()
    {
        ObscuredPrefs.SetString(Key, JsonSerializer.Serialize(this, json));
    }

    public float GetRating()
    {
        return rating;
    }

    public void ChangeRating(float delta)
    {
        rating += delta;
    }

    /// <summary>
    /// Level 1 at 100 XP, 2 at 400, 3 at 900: each level needs more than the last.
    /// </summary>
    public int GetLevel()
    {
        return (int)Math.Sqrt(experience / 100.0);
    }

    public bool BuyItem(int price)
    {
        if (money < price)
        {
            return false;
        }
        money -= price;
        return true;
    }

    public void AddMoney(int count)
    {
        money += count;
    }

    public void PlusExperience(int xp, bool withAds)
    {
        experience += (int)(xp * GetBoostMultiplier(withAds));
    }

    public bool DoBoostActive()
    {
        return boosterEnd > UnbiasedTime.Instance.Now();
    }

    /// <summary>
    /// Ads add 0.5 and a booster adds 1: 1.5, 2 or 2.5 with both, 1 with neither.
    /// </summary>
    public float GetBoostMultiplier(bool withAds = false)
    {
        return 1 + (withAds ? 0.5f : 0) + (DoBoostActive() ? 1 : 0);
    }

    public bool DoUseAds()
    {
        return useAds;
    }

    public void SwitchGameAds(bool on)
    {
        useAds = on;
        SavePlayerData();
    }
}
