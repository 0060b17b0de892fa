/*
 * Keeps the player's best score, settings, consent flags and last ad time in one serializable
 * record, stored as encrypted JSON under the PlayerPrefs key "profile". Get finds the scene's
 * Profile on first access, loads or creates the record, and stamps the ad time. Every setter
 * writes the whole record back at once.
 */
using System;
using UnityEngine;

public class Profile : MonoBehaviour
{
    [Serializable]
    class LocalData
    {
        public int bestScore;

        public bool GDPRConsent;
        public bool GDPRAsked;

        public int random;

        public long lastAdTime;

        public bool adsDisabled;

        public bool music = true;
        public bool sound = true;
    }

    LocalData localData;

    /// <summary>
    /// Built from a System.Random with a fixed seed, so the same 100-character passphrase comes out
    /// on every run and Decrypt can read what Encrypt wrote. Changing the seed or the alphabet
    /// makes stored profiles unreadable.
    /// </summary>
    public static string Key
    {
        get
        {
            string result = string.Empty;
            System.Random realRandom = new System.Random(45300);
            for (int i = 0; i < 100; i++)
            {
                result += "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789"[realRandom.Next() % "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789".Length];
            }
            return result;
        }
    }

    /// <summary>
    /// A missing profile gets a new record with a group of 0–9 (the integer upper bound is
    /// exclusive). It is saved at once so the group stays fixed on later runs.
    /// </summary>
    void Load()
    {
        if (PlayerPrefs.HasKey("profile"))
        {
            var json = PlayerPrefs.GetString("profile");
            json = StringCipher.Decrypt(json, Key);
            localData = JsonUtility.FromJson<LocalData>(json);
        }
        else
        {
            localData = new LocalData();
            localData.random = UnityEngine.Random.Range(0, 10);
            Save();
        }
    }

    void Save()
    {
        var json = JsonUtility.ToJson(localData);
        json = StringCipher.Encrypt(json, Key);
        PlayerPrefs.SetString("profile", json);
    }

    static Profile instance;
    /// <summary>
    /// On first access this also calls AdShown, so LastAdTime restarts from that moment.
    /// </summary>
    public static Profile Get
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<Profile>();
                instance.Load();
                instance.AdShown();
            }

            return instance;
        }
    }

    public int PersonalBestScore
    {
        get
        {
            return localData.bestScore;
        }
    }

    public int Group
    {
        get
        {
            return localData.random;
        }
    }

    /// <summary>
    /// Stored as UTC ticks in a long, because JsonUtility does not serialize DateTime.
    /// </summary>
    public DateTime LastAdTime
    {
        get
        {
            return new DateTime(localData.lastAdTime, DateTimeKind.Utc);
        }
    }

    /// <summary>
    /// Setting either value also records that the question was asked.
    /// </summary>
    public bool GDPRConsent
    {
        get
        {
            return localData.GDPRConsent;
        }
        set
        {
            localData.GDPRConsent = value;
            localData.GDPRAsked = true;
            Save();
        }
    }

    public bool GDPRAsked
    {
        get
        {
            return localData.GDPRAsked;
        }
    }

    public bool Sound
    {
        get
        {
            return localData.sound;
        }
        set
        {
            localData.sound = value;
            Save();
        }
    }

    public bool Music
    {
        get
        {
            return localData.music;
        }
        set
        {
            localData.music = value;
            Save();
        }
    }

    public bool AdsDisabled
    {
        get
        {
            return localData.adsDisabled;
        }
        set
        {
            localData.adsDisabled = value;
            Save();
        }
    }

    /// <summary>
    /// Saves only on a strictly higher score; an equal score leaves the record untouched.
    /// </summary>
    public void GameOver(int score)
    {
        if (score > PersonalBestScore)
        {
            localData.bestScore = score;
            Save();
        }
    }

    public void AdShown()
    {
        localData.lastAdTime = DateTime.UtcNow.Ticks;
        Save();
    }
}
