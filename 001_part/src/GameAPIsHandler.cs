/*
 * Drives the game progress calls from UI fields. Saving can first write a small timestamp file
 * under persistentDataPath and pass its path, with the data and metadata, to SaveProgressFile.
 * Loading calls GetProgress and fills the load fields. Reading asks ReadProgress for
 * persistentDataPath plus a remembered file name. Its completion then reads that file's text
 * locally. m_sFileSaveName is the state that links save and load to read. Each completion handler
 * casts the IResult to its own result type and returns silently on a mismatch.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using MelveLor;

public class GameAPIsHandler : BaseScreenHandler
{
    public InputField ifDataSave;
    public InputField ifMetaDataSave;
    public InputField ifFileSave;
    public Toggle tgIncludeFile;

    public InputField ifDataLoad;
    public InputField ifMetaDataLoad;
    public InputField ifFileLoad;
    public Toggle tgSendData;
    public InputField ifReadGameProgress;

    public Button btnSaveProgress;

    /// <summary>
    /// The name that the read button appends to persistentDataPath. A save with a file and a
    /// successful load overwrite it, so a read uses whichever of these happened last.
    /// </summary>
    string m_sFileSaveName = "GameProgress";

    // Use this for initialization
    void Start()
    {
        screenType = TestMelveLor.SCREENS.GAME_APIS;
    }

    public void OnBtnSaveProgressClicked()
    {
        string filePath = string.Empty;

        // There are three cases. With the toggle on and a name given, the file is written and
        // saved. With the toggle on and no name, only a red message is shown and nothing is sent.
        // With the toggle off, progress is saved with an empty path.
        if (tgIncludeFile.isOn && !string.IsNullOrEmpty(ifFileSave.text))
        {
            m_sFileSaveName = ifFileSave.text;
            filePath = Application.persistentDataPath + "/" + m_sFileSaveName;
            // The writer is closed before SaveProgressFile, so the file exists with its content
            // when the path is handed over.
            StreamWriter Writer = new StreamWriter(filePath);
            Writer.Write("File created on : " + System.DateTime.Now.ToString());
            Writer.Close();
            MelveLor.MelveLor.Instance.SaveProgressFile(filePath, ifMetaDataSave.text, ifDataSave.text);
        }
        else if (tgIncludeFile.isOn && string.IsNullOrEmpty(ifFileSave.text))
        {
             TestMelveLor.GetInstance().ShowResultCallAPIs(btnSaveProgress.transform.position, "Please enter file name", false);
        }

        // filePath is still string.Empty on this branch, so the save carries data and metadata but
        // no file.
        if (!tgIncludeFile.isOn)
        {
            MelveLor.MelveLor.Instance.SaveProgressFile(filePath, ifMetaDataSave.text, ifDataSave.text);
        }
    }

    public void OnSaveProgressCompleted(IResult result)
    {
        SaveProgressResult save_result = result as SaveProgressResult;
        if (save_result == null)
        {
            return;
        }

        if (save_result.Succeeded)
        {
            string strResult = "Success: " + save_result.Succeeded;
            strResult += ", Saved At: " + save_result.SavedAt;
        }

        // Shown for any SaveProgressResult; the Succeeded flag makes ResultTextHandler colour it
        // blue or red.
        TestMelveLor.GetInstance().ShowResultCallAPIs(btnSaveProgress.transform.position, "Save progress completed", save_result.Succeeded);
    }

    public void OnBtnLoadProgressClicked()
    {
        MelveLor.MelveLor.Instance.GetProgress(tgSendData.isOn);
    }

    public void OnLoadProgressCompleted(IResult result)
    {
        GetProgressResult get_result = result as GetProgressResult;
        if (get_result == null)
        {
            return;
        }

        if (get_result.Succeeded)
        {
            string strResult = "Success: " + get_result.Succeeded;
            strResult += ", Progress: Data: " + get_result.Data + ", Meta: ";
            strResult += get_result.Meta + ", File: " + get_result.File + ", Saved At: " + get_result.SavedAt;

            ifDataLoad.text = get_result.Data;
            ifMetaDataLoad.text = get_result.Meta;
            ifFileLoad.text = get_result.File;

            // A following read uses this loaded file name instead of the one last saved.
            m_sFileSaveName = get_result.File;
        }
        else
        {
            ifFileLoad.text = "Get Progress Fail! Error Message = " + get_result.Message;
        }
    }

    public void OnBtnReadProgressClicked()
    {
        MelveLor.MelveLor.Instance.ReadProgress(Application.persistentDataPath + "/" + m_sFileSaveName);
    }

    public void OnReadProgressCompleted(IResult result)
    {
        ReadProgressResult read_result = result as ReadProgressResult;

        if (read_result == null)
        {
            Debug.Log("OnReadProgressCompleted result null");
            return;
        }

        if (read_result.Succeeded)
        {
            // The text comes from the FullPath reported in the result, read synchronously, not
            // from the path built in OnBtnReadProgressClicked.
            string readPath = new string(read_result.FullPath.ToCharArray());
            string readText = System.IO.File.ReadAllText(readPath);
            string strResult = "File data : " + readText;
            ifReadGameProgress.text = strResult;
        }
        else
        {
            // On failure the error code is shown in place of the file text.
            ifReadGameProgress.text = "Read Progress Fail! Error Message = " + read_result.ErrorCode;
        }
    }

    public void OnBtnUpdateGameStatsClicked()
    {
        // Sends two fixed public stats; OnUpdateGameStatsCompleted does nothing with the reply.
        GameStats stats = new GameStats();

        GameStat stat = new GameStat();
        stat.Public = true;
        stat.Title = "Game stat 1";
        stat.Value = "Value game stat 1";

        GameStat stat2 = new GameStat();
        stat2.Public = true;
        stat2.Title = "Game stat 2";
        stat2.Value = "Value game stat 2";

        stats.Add(stat);
        stats.Add(stat2);

        MelveLor.MelveLor.Instance.UpdateGameStats(stats);
    }

    public void OnUpdateGameStatsCompleted(IResult a_result)
    {

    }
}
