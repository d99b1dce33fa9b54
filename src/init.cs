/*
 * Plays a timed intro, makes sure the player has a nickname and a random id, and posts both to the
 * game server before moving on. Start chains fades through Invoke and tween callbacks (logo, t1,
 * t2, bg1) until showbtn runs; cancle jumps straight to showbtn. showbtn either reuses the stored
 * nick and id or opens the nickname input, whose confirm leads to getuser. The server's JSON reply
 * fills the person component on model, which survives the load of scene 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;

public class init : MonoBehaviour
{
    public GameObject logo, t1, t2, bg1, model, nickinput;
    public UIInput nick;
    public AudioSource music;
    void Start()
    {
        Invoke("logofadeout", 2);
        // model keeps its person data across SceneManager.LoadScene, which the rest of the flow
        // relies on.
        DontDestroyOnLoad(model);
        // Only cj0 is checked, so nine keys cj0 to cj8 are zeroed once, on a first run or after
        // deleteall.
        if (PlayerPrefs.HasKey("cj0"))
        {
        }
        else
        {
            for (int i = 0; i < 9; i++)
            {
                PlayerPrefs.SetInt("cj" + i, 0);
            }
        }
    }
    public void deleteall()
    {
        PlayerPrefs.DeleteAll();
    }
    private void logofadeout()
    {
        // With Start's 2 second delay and the fixed waits below, bg1 begins fading in about 11.5
        // seconds after start (2 + 1.5 + 3 + 1 + 3 + 1).
        TweenAlpha.Begin(logo, 1.5f, 0).AddOnFinished(t1fadein);
    }
    private void t1fadein()
    {
        print("sss");
        t1.SetActive(true);
        TweenAlpha.Begin(t1, 1.75f, 1);
        Invoke("t1fadeout", 3);
    }
    public void t1fadeout()
    {
        TweenAlpha.Begin(t1, 1f, 0f);
        Invoke("t2fadein", 1);
    }
    public void t2fadein()
    {
        t2.SetActive(true);
        TweenAlpha.Begin(t2, 1.75f, 1);
        Invoke("t2fadeout", 3);
    }
    public void t2fadeout()
    {
        TweenAlpha.Begin(t2, 1f, 0f);
        Invoke("bg1fadein", 1);
    }
    public void bg1fadein()
    {
        bg1.SetActive(true);
        TweenAlpha.Begin(bg1, 1, 1).AddOnFinished(showbtn);
    }
    public void cancle()
    {
        print("ss");
        // Stops the pending Invoke steps and the fades whose end starts the next step, so skipping
        // the intro does not reopen later texts after the button shows.
        CancelInvoke();
        TweenAlpha.Begin(logo, 0f, 0f);
        TweenAlpha.Begin(bg1, 0f, 1f);
        showbtn();
    }
    public void showbtn()
    {
        if (PlayerPrefs.HasKey("jlbj"))
        {
            // A stored id means the nickname was saved earlier by surenick, so both are restored
            // and the input is skipped.
            model.GetComponent<person>().Nick = PlayerPrefs.GetString("ljbjn");
            model.GetComponent<person>().Uid = PlayerPrefs.GetString("jlbj");
            getuser();
        }
        else
        {
            nickinput.SetActive(true);
        }
    }
    public void startgame()
    {

    }
    public void surenick()
    {
        // Only names of 1 to 7 characters are accepted; otherwise the input stays open with no
        // message.
        if (nick.value.Length >= 8) return;
        if (nick.value.Length <= 0) return;

        model.GetComponent<person>().Nick = nick.value;
        nickinput.SetActive(false);
        PlayerPrefs.SetString("ljbjn", nick.value);
        getuser();
    }
    void Update()
    {

    }

    private void getuser()
    {
        // With a saved id there is nothing to do here, because showbtn has already copied it into
        // person.
        if (PlayerPrefs.HasKey("jlbj"))
        {

        }
        else
        {
            char[] letters = { 'a', 'b', 'c', 'd', 'e', 'f', 'g', 'h', 'j', 'k', 'l', 'q', 'w', 'e', 'r', 't', 'y', 'u', 'i', 'o', 'p', 'z', 'x', 'c', 'v', 'b', 'n', 'm' };
            int[] digits = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };
            string uid = string.Empty;
            // Builds 15 characters, each a letter or a digit with equal chance; the index is
            // floor(value × length), e.g. 0.5 × 10 gives digit 5.
            for (int i = 0; i < 15; i++)
            {
                if (UnityEngine.Random.value < 0.5f)
                {
                    uid += letters[Mathf.FloorToInt(UnityEngine.Random.value * letters.Length)];
                }
                else
                {
                    uid += digits[Mathf.FloorToInt(UnityEngine.Random.value * digits.Length)].ToString();
                }
            }
            print(uid);
            PlayerPrefs.SetString("jlbj", uid);
            model.GetComponent<person>().Uid = uid;
        }

        WWWForm wForm = new WWWForm();
        wForm.AddField("uid", model.GetComponent<person>().Uid);
        wForm.AddField("nick", model.GetComponent<person>().Nick);
        StartCoroutine(SendPost("https://www.gameserver.example/drapp/getuser.php/", wForm));

    }
    IEnumerator SendPost(string _url, WWWForm _wForm)   //서버로 데이터 보냄
    {
        WWW postData = new WWW(_url, _wForm);
        yield return postData;

        // On error the reply is only logged, so the player stays on this scene with no retry.
        if (postData.error != null)
        {
            //서버가 응답하지 않을 때
            Debug.Log(postData.error);
        }
        else
        {
            //서버로부터 데이터를 받았을 시
            print(postData.text);
            string jst = postData.text;
            JsonData jd = JsonMapper.ToObject(jst);
            // A null point becomes 0 so the int cast below has a number to read.
            if(jd["point"]==null)jd["point"]=0;
            model.GetComponent<person>().Point = (int)jd["point"];
            model.GetComponent<person>().Kjlist = jd["kjlist"];
            model.GetComponent<person>().Login = (int)jd["login"];
            model.GetComponent<person>().Adurl = (string)jd["adurl"];
            model.GetComponent<person>().Appleurl = (string)jd["appleurl"];
            model.GetComponent<person>().Gameid = (string)jd["adid"];
            // Scene 1 is loaded only after every field has been copied into person.
            SceneManager.LoadScene(1);
        }
        yield return null;
    }

    public long GetTimestamp()
    {
        // Returns milliseconds elapsed since a fixed epoch, computed from the current UTC time.
        TimeSpan t = DateTime.Now.ToUniversalTime() - new DateTime(2010, 1, 1);
        return (long)t.TotalMilliseconds;
    }
}
