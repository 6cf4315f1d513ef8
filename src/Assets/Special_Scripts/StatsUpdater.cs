/*
 * Fills a results panel with the current run's and best-ever statistics from GameProgress, and
 * shows a medal beside each value that meets its target constant. It refreshes on Start and on
 * every OnEnable, so reopening the panel shows fresh values. The credits variant also unlocks
 * achievements from the best-value medals.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatsUpdater : MonoBehaviour
{
    public Text currentTime;
    public Text bestTime;
    public Text currentDeaths;
    public Text bestDeaths;
    public Text currentCoins;
    public Text bestCoins;
    public Text currentScrolls;
    public Text bestScrolls;
    public Text currentRooms;
    public Text bestRooms;
    public Text currentShots;
    public Text bestShots;
    public Text currentEnemies;
    public Text bestEnemies;

    /// <summary>
    /// Time is in seconds, so 2400 is 40 minutes. Time, deaths, shots and enemies meet their target
    /// at or below it; coins, scrolls and rooms at or above it.
    /// </summary>
    public const float targetTime = 2400.0f;
    public const int targetDeaths = 20;
    public const int targetCoins = 120;
    public const int targetScrolls = 3;
    public const int targetRooms = 55;
    public const int targetShots = 99;
    public const int targetEnemies = 20;

    public GameObject medalCurrentTime;
    public GameObject medalCurrentDeaths;
    public GameObject medalCurrentCoins;
    public GameObject medalCurrentScrolls;
    public GameObject medalCurrentRooms;
    public GameObject medalCurrentShots;
    public GameObject medalCurrentEnemies;

    public GameObject medalBestTime;
    public GameObject medalBestDeaths;
    public GameObject medalBestCoins;
    public GameObject medalBestScrolls;
    public GameObject medalBestRooms;
    public GameObject medalBestShots;
    public GameObject medalBestEnemies;

    public bool creditsStats;

    private void Start()
    {
        UpdateStats();
    }

    /// <summary>
    /// On the first activation both OnEnable and Start run, so the panel is filled twice. Later
    /// activations refresh only through here.
    /// </summary>
    private void OnEnable()
    {
        UpdateStats();
    }

    public void UpdateStats()
    {
        SetTimeText(currentTime, GameProgress.Instance.currentTime);
        SetTimeText(bestTime, GameProgress.bestTime);
        currentDeaths.text = GameProgress.Instance.currentDeaths.ToString();
        bestDeaths.text = GameProgress.bestDeaths.ToString();
        currentCoins.text = GameProgress.Instance.CoinsCollected.ToString();
        bestCoins.text = GameProgress.bestCoins.ToString();
        currentScrolls.text = GameProgress.Instance.currentScrolls.ToString();
        bestScrolls.text = GameProgress.bestScrolls.ToString();
        currentRooms.text = GameProgress.Instance.currentRooms.ToString();
        bestRooms.text = GameProgress.bestRooms.ToString();
        currentShots.text = GameProgress.Instance.currentShots.ToString();
        bestShots.text = GameProgress.bestShots.ToString();
        currentEnemies.text = GameProgress.Instance.enemiesKilled.ToString();
        bestEnemies.text = GameProgress.bestEnemies.ToString();

        // Every medal is set on or off on each call, so none stays lit from an earlier refresh.
        medalBestTime.SetActive(GameProgress.bestTime <= StatsUpdater.targetTime);
        medalBestDeaths.SetActive(GameProgress.bestDeaths <= StatsUpdater.targetDeaths);
        medalBestCoins.SetActive(GameProgress.bestCoins >= StatsUpdater.targetCoins);
        medalBestScrolls.SetActive(GameProgress.bestScrolls >= StatsUpdater.targetScrolls);
        medalBestRooms.SetActive(GameProgress.bestRooms >= StatsUpdater.targetRooms);
        medalBestShots.SetActive(GameProgress.bestShots <= StatsUpdater.targetShots);
        medalBestEnemies.SetActive(GameProgress.bestEnemies <= StatsUpdater.targetEnemies);

        //current run
        medalCurrentTime.SetActive(GameProgress.Instance.currentTime <= StatsUpdater.targetTime);
        medalCurrentDeaths.SetActive(GameProgress.Instance.currentDeaths <= StatsUpdater.targetDeaths);
        medalCurrentCoins.SetActive(GameProgress.Instance.CoinsCollected >= StatsUpdater.targetCoins);
        medalCurrentScrolls.SetActive(GameProgress.Instance.currentScrolls >= StatsUpdater.targetScrolls);
        medalCurrentRooms.SetActive(GameProgress.Instance.currentRooms >= StatsUpdater.targetRooms);
        medalCurrentShots.SetActive(GameProgress.Instance.currentShots <= StatsUpdater.targetShots);
        medalCurrentEnemies.SetActive(GameProgress.Instance.enemiesKilled <= StatsUpdater.targetEnemies);

        // The unlocks read the best-value medals' activeSelf, so they must come after the
        // SetActive calls above. Coins, scrolls and rooms unlock nothing on their own and only
        // count toward the all-medals achievement.
        if (creditsStats)
        {
            //unlock achievements from best times
            if (medalBestTime.activeSelf)
                Achievements.Instance.UnlockAchievement(Achievements.AchievementID.Sprinter);

            if (medalBestDeaths.activeSelf)
                Achievements.Instance.UnlockAchievement(Achievements.AchievementID.Deaths);

            if (medalBestShots.activeSelf)
                Achievements.Instance.UnlockAchievement(Achievements.AchievementID.Shots);

            if (medalBestEnemies.activeSelf)
                Achievements.Instance.UnlockAchievement(Achievements.AchievementID.Pacifist);

            if (medalBestTime.activeSelf && medalBestDeaths.activeSelf && medalBestCoins.activeSelf && medalBestScrolls.activeSelf && medalBestRooms.activeSelf && medalBestShots.activeSelf && medalBestEnemies.activeSelf)
                Achievements.Instance.UnlockAchievement(Achievements.AchievementID.Medals);
        }
    }

    /// <summary>
    /// Formats seconds as HH:MM:SS, padding any part below 10 with a zero and dropping fractions.
    /// For example, 3725.9 floors to 3725, giving 1 hour with 125 s left, then 2 minutes and 5
    /// seconds, shown as 01:02:05. Hours above 99 print in full.
    /// </summary>
    protected void SetTimeText(Text field, float timeValue)
    {
        int displayTime = Mathf.FloorToInt(timeValue);
        int hours = displayTime / 3600;
        field.text = (hours > 9 ? string.Empty : "0") + hours + ":";
        displayTime %= 3600;
        int minutes = displayTime / 60;
        field.text += (minutes > 9 ? string.Empty : "0") + minutes + ":";
        int seconds = displayTime % 60;
        field.text += (seconds > 9 ? string.Empty : "0") + seconds;
    }
}
