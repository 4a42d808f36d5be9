// Stand-in for the game's own classes (global namespace): only the fields and methods that Nice Mode
// patches or reads. The method bodies are empty: the game's own work is not rebuilt, and the host
// calls these methods with GameObject.SendMessage.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class LocalizationManager : MonoBehaviour
{
    void Awake()
    {
    }
}

public class TruckScreenText : MonoBehaviour
{
    public List<Page> pages = new List<Page>();
    string nicknameTaxman = "Taxman";
    string currentNickname = "Taxman";

    void Start()
    {
    }

    public class Page
    {
        public List<Message> textLines = new List<Message>();
    }

    public class Message
    {
        public string messageName;
        public List<string> textLines = new List<string>();
    }
}

public class RunManager : MonoBehaviour
{
    public List<Level> levels = new List<Level>();
    public List<Level> levelShop = new List<Level>();
    public List<Level> levelArena = new List<Level>();
    public Level levelLobby;
    public Level levelTutorial;

    void Awake()
    {
    }
}

public class Level : ScriptableObject
{
    public Color FogColor;
    public float FogStartDistance;
    public float FogEndDistance;
    public Color AmbientColor;
    public Color AmbientColorAdaptation;
    public float ColorTemperature;
    public Color ColorFilter;
    public float BloomIntensity;
    public float BloomThreshold;
    public float VignetteIntensity;
    public Color VignetteColor;
}

public class PostProcessing : MonoBehaviour
{
    ColorGrading colorGrading = new ColorGrading();
    float colorGradingSaturation;
    float colorGradingContrast;

    void Setup()
    {
    }
}

public class LevelGenerator : MonoBehaviour
{
    void GenerateDone()
    {
    }
}

public class EnemyParent : MonoBehaviour
{
    void Spawn()
    {
    }
}
