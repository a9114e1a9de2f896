/*
 * Supplies built-in translations of a few start-up strings (connection error, retry, loading and
 * new-version messages) so they can be shown before, or without, a downloaded translation file.
 * Initialise must run before any non-English Loc.T call. It lets Loc fix the language, then
 * installs that language's map as Loc's active dictionary. A later successful Loc.Load replaces
 * that map in full, so these entries serve only as an early fallback.
 */
using System;
using System.Collections.Generic;

using lib.locale;

/// <summary>
/// Instead of loading translations from a text file, just hard code translations of important text.
/// </summary>
public static class OfflineLoc
{
    /// <summary>
    /// Keyed by the same eleven codes as Loc's supported language list, each with the same eight
    /// ids. Ids follow Loc's "IDS_" plus upper-case text rule only where the text is one word, so
    /// T("Retry") and T("Ok") find "IDS_RETRY" and "IDS_OK". The rest, such as "IDS_ALERT_INFO" for
    /// "Information", must be requested with an explicit id. The "en" entry is needed even though T
    /// never looks English up, because Initialise indexes this map by whatever Loc.Language is.
    /// </summary>
    private static Dictionary<String, Dictionary<String, String>> _offlineTranslations  = new Dictionary<String, Dictionary<String, String>>()
    {
        {
            "pt-BR", new Dictionary<String, String> () 
            {
                {"IDS_ALERT_INFO", "Informações"},
                {"IDS_RETRY", "Tentar novamente"},
                {"IDS_GAMESTART_CONNECT_SERVER", "Não se pode conectar ao servidor do jogo. Por favor, verifique sua conexão à internet e tente novamente."},
                {"IDS_LOADING_MESSAGE", "Populando a lagoa..."},
                {"IDS_NEW_VERSION_IOS", "Descarregue a última versão da AppStore."},
                {"IDS_NEW_VERSION_ANDROID_GOOGLE_PLAY", "Descarregue a última versão da Google Play Store."},
                {"IDS_OK", "Ok"},
                {"IDS_NEW_VERSION_TITLE", "Nova versão disponível"}
            }
        },
        {
            "th", new Dictionary<String, String> () 
            {
                {"IDS_ALERT_INFO", "ข้อมูล"},
                {"IDS_RETRY", "ลองใหม่"},
                {"IDS_GAMESTART_CONNECT_SERVER", "ไม่สามารถเชื่อมต่อกับเซิร์ฟเวอร์เกม กรุณาตรวจการเชื่อมต่ออินเทอร์เน็ตของท่านแล้วลองใหม่"},
                {"IDS_LOADING_MESSAGE", "เพิ่มจำนวนปลาในสระ"},
                {"IDS_NEW_VERSION_IOS", "กรุณาดาวน์โหลดรุ่นใหม่ล่าสุดจากแอปสโตร์"},
                {"IDS_NEW_VERSION_ANDROID_GOOGLE_PLAY", "กรุณาดาวน์โหลดรุ่นใหม่ล่าสุดจากกูเกิลเพลย์สโตร์"},
                {"IDS_OK", "Ok"},
                {"IDS_NEW_VERSION_TITLE", "มีรุ่นใหม่ให้ใช้"}
            }
        },
        {
            "ko", new Dictionary<String, String> () 
            {
                {"IDS_ALERT_INFO", "추가 정보" },
                {"IDS_RETRY", "다시 시도" },
                {"IDS_GAMESTART_CONNECT_SERVER", "게임 서버에 연결할 수 없습니다.인터넷 연결을 확인하고 다시 시도하세요." },
                {"IDS_LOADING_MESSAGE", "연못을 채우는 중..." },
                {"IDS_NEW_VERSION_IOS", "App Store에서 최신 버전을 다운로드하세요." },
                {"IDS_NEW_VERSION_ANDROID_GOOGLE_PLAY", "Google Play스토어 최신 버전을 다운로드하세요." },
                {"IDS_OK", "확인" },
                {"IDS_NEW_VERSION_TITLE", "새 버전 배포 중" }
            }
        },
        {
            "ja", new Dictionary<String, String> () 
            {
                {"IDS_ALERT_INFO", "情報"},
                {"IDS_RETRY", "再試行"},
                {"IDS_GAMESTART_CONNECT_SERVER", "ゲームサーバーに接続できません。インターネット接続を確認の上、再試行してください。"},
                {"IDS_LOADING_MESSAGE", "池の生物を生成中…"},
                {"IDS_NEW_VERSION_IOS", "App Storeより最新版をダウンロードしてください。"},
                {"IDS_NEW_VERSION_ANDROID_GOOGLE_PLAY", "Google Playストアより最新版をダウンロードしてください。"},
                {"IDS_OK", "OK"},
                {"IDS_NEW_VERSION_TITLE", "新バージョンを利用可能"}
            }
        },
        {
            "zh-Hant", new Dictionary<String, String> () 
            {
                {"IDS_ALERT_INFO", "通知"},
                {"IDS_RETRY", "重試"},
                {"IDS_GAMESTART_CONNECT_SERVER", "無法連線至遊戲伺服器。請檢查你的網路連線並再試一次。"},
                {"IDS_LOADING_MESSAGE", "移動至池塘中…"},
                {"IDS_NEW_VERSION_IOS", "請於App Store下載最新的版本。"},
                {"IDS_NEW_VERSION_ANDROID_GOOGLE_PLAY", "請於Google Play商店下載最新的版本。"},
                {"IDS_OK", "OK"},
                {"IDS_NEW_VERSION_TITLE", "有新版本可用"}
            }
        }
        ,
        {
            "zh-Hans", new Dictionary<String, String> () 
            {
                {"IDS_ALERT_INFO", "信息"},
                {"IDS_RETRY", "重试"},
                {"IDS_GAMESTART_CONNECT_SERVER", "无法连接至游戏服务器。请检查你的互联网连接并重试。"},
                {"IDS_LOADING_MESSAGE", "正在向池塘增加新成员……"},
                {"IDS_NEW_VERSION_IOS", "请在应用商店下载最新版本。"},
                {"IDS_NEW_VERSION_ANDROID_GOOGLE_PLAY", "请在谷歌Play商店下载最新版本。"},
                {"IDS_OK", "确定"},
                {"IDS_NEW_VERSION_TITLE", "有新版本可用"}
            }
        },
        {
            "es", new Dictionary<String, String> () 
            {
                {"IDS_ALERT_INFO", "Información"},
                {"IDS_RETRY", "Reintentar"},
                {"IDS_GAMESTART_CONNECT_SERVER", "No se puede conectar al servidor del juego. Comprueba tu conexión a Internet y vuelve a intentarlo."},
                {"IDS_LOADING_MESSAGE", "Poblando el estanque..."},
                {"IDS_NEW_VERSION_IOS", "Descarga la última versión de la AppStore."},
                {"IDS_NEW_VERSION_ANDROID_GOOGLE_PLAY", "Descarga la última versión de la Google Play Store."},
                {"IDS_OK", "Vale"},
                {"IDS_NEW_VERSION_TITLE", "Nueva versión disponible"}
            }
        },
        {
            "de", new Dictionary<String, String> () 
            {
                {"IDS_ALERT_INFO", "Informationen"},
                {"IDS_RETRY", "Nochmal"},
                {"IDS_GAMESTART_CONNECT_SERVER", "Verbindung zum Spielserver fehlgeschlagen. Internetverbindung überprüfen und erneut probieren."},
                {"IDS_LOADING_MESSAGE", "Den Teich bevölkern\u00A0…"},
                {"IDS_NEW_VERSION_IOS", "Bitte die letzte Version des AppStores herunterladen."},
                {"IDS_NEW_VERSION_ANDROID_GOOGLE_PLAY", "Bitte die letzte Version des Google-Play-Stores herunterladen."},
                {"IDS_OK", "Ok"},
                {"IDS_NEW_VERSION_TITLE", "Neue Version verfügbar"}
            }
        },
        {
            "it", new Dictionary<String, String> () 
            {
                {"IDS_ALERT_INFO", "Informazioni"},
                {"IDS_RETRY", "Riprova"},
                {"IDS_GAMESTART_CONNECT_SERVER", "Impossibile connettersi al server di gioco. Controlla la connessione a Internet e riprova."},
                {"IDS_LOADING_MESSAGE", "Popolamento del laghetto..."},
                {"IDS_NEW_VERSION_IOS", "Scarica l'ultima versione da AppStore."},
                {"IDS_NEW_VERSION_ANDROID_GOOGLE_PLAY", "Scarica l'ultima versione da Google Play Store."},
                {"IDS_OK", "Ok"},
                {"IDS_NEW_VERSION_TITLE", "Nuova versione disponibile"}
            }
        },
        {
            "fr", new Dictionary<String, String> () 
            {
                {"IDS_ALERT_INFO", "Informations"},
                {"IDS_RETRY", "Réessayer"},
                {"IDS_GAMESTART_CONNECT_SERVER", "Impossible de se connecter au serveur de jeu. Merci de vérifier ta connexion Internet et de ressayer."},
                {"IDS_LOADING_MESSAGE", "Peuplement de l'étang..."},
                {"IDS_NEW_VERSION_IOS", "Merci de télécharger la version la plus récente depuis AppStore."},
                {"IDS_NEW_VERSION_ANDROID_GOOGLE_PLAY", "Merci de télécharger la version la plus récente depuis Google Play Store."},
                {"IDS_OK", "OK"},
                {"IDS_NEW_VERSION_TITLE", "Nouvelle version disponible"}
            }
        },
        {
            "en", new Dictionary<String, String> () 
            {
                {"IDS_ALERT_INFO", "Information"},
                {"IDS_RETRY", "Retry"},
                {"IDS_GAMESTART_CONNECT_SERVER", "Cannot connect to game server. Please check your internet connection and retry."},
                {"IDS_LOADING_MESSAGE", "Populating the pond..."},
                {"IDS_NEW_VERSION_IOS", "Please download the newest version from the AppStore."},
                {"IDS_NEW_VERSION_ANDROID_GOOGLE_PLAY", "Please download the newest version from the Google Play Store."},
                {"IDS_OK", "Ok"},
                {"IDS_NEW_VERSION_TITLE", "New version available"}
            }
        }
    };

    /// <summary>
    /// Loc.Language can only hold a value DetermineLanguage accepted, and each of those has an
    /// entry here, so the indexer finds a map. Adding a code to Loc's list without an entry here
    /// would make it throw KeyNotFoundException.
    /// </summary>
    public static void Initialise()
    {
        // Fixing the language first makes it available as the key below. Loc.Language would
        // determine it anyway, but this call also logs the chosen language and URL prefix.
        Loc.Initialise();
        // The inner map itself is handed over, so Loc reads these entries directly. Calling
        // Initialise again after a successful download would put this map back in place of the
        // parsed file while Loaded stays true.
        Loc.StoreOfflineTranslations(_offlineTranslations[Loc.Language]);
    }
}
