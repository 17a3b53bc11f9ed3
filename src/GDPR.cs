/*
 * Decides at startup whether to ask the player for ad consent. If the device region is in a fixed
 * list and no choice is stored under the "NPA" key, the consent panel is shown. ClickYes and
 * ClickNo store 0 or 1 under "NPA" and save it, then GDPRFinish shows the next panel, starts ads
 * through Layers and hides the consent panel.
 */
using UnityEngine;
using System;

public class GDPR : MonoBehaviour
{

    public GameObject panel;
    public GameObject nextPanel;
    public string GDPRLink;    
    /// <summary>
    /// Your button to show GDPR Panel
    /// </summary>
    public GameObject gdprButton;

    public Layers Layers;

    public void ClickYes()
    {
        PlayerPrefs.SetInt("NPA", 0);
        PlayerPrefs.Save();
        GDPRFinish();

    }

    public void ClickNo()
    {
        PlayerPrefs.SetInt("NPA", 1);
        PlayerPrefs.Save();
        GDPRFinish();


    }

    public void ClickURL()
    {
        Application.OpenURL(GDPRLink);
    }

    void GDPRFinish()
    {
        if(nextPanel) {
            nextPanel.SetActive(true);
        }
        Layers.StartAds();
        panel.SetActive(false);
    }

    void Start()
    {
        // Europe Countries
        string countryCode = PreciseLocale.GetRegion() ;

        if ("AT BE BG HR CY CZ DK EE FI FR DE GR HU IE IT LV LT LU MT NL PL PT RO SK SI ES SE GB GF GP MQ ME YT RE MF GI AX PM GL BL SX AW CW WF PF NC TF AI BM IO VG KY FK MS PN SH GS TC AD LI MC SM VA JE GG GI CH".Contains(countryCode))
        {
            // GetInt returns -1 when "NPA" was never saved, so the panel opens only until a choice
            // has been stored.
            int npa = PlayerPrefs.GetInt("NPA", -1);
            if (npa < 0)
            {
                panel.SetActive(true);

            }
            if (gdprButton) {
                gdprButton.SetActive(true);
            }

        }
        else
        {
            if(gdprButton) {
                gdprButton.SetActive(false);
            }
            panel.SetActive(false);
            
        }
        if (nextPanel)
        {
            nextPanel.SetActive(true);
        }
    }
}
