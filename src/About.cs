using UnityEngine;

/// <summary>
/// About screen: fills localized credit texts, wires link buttons, and stacks the elements
/// vertically so the scroll height can be measured from them.
/// </summary>
public class About : UIScrollableText
{
    public TextMesh[] texts;

    public GameObject[] elements;

    public UIButton[] links;

    /// <summary>
    /// base.Start runs first so inherited scroll setup exists before texts change; the layout below
    /// must follow the text assignments because it reads renderer bounds, which depend on the
    /// wrapped text.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        // The second argument is the wrap width passed to Locale; titles use 24, body lines 28,
        // and the long title lists 66 so they wrap less.
        texts[0].text = Locale.GetWrappedString("ABOUT_TITLE", 24, false);
        // The localized version line carries a "%1" placeholder that is replaced with the native
        // app version string.
        texts[1].text = Locale.GetWrappedString("ABOUT_VERSION", 24, false).Replace("%1", GetAppVersionString());
        texts[2].text = Locale.GetWrappedString("ABOUT_PUBLISHER", 28, false);
        texts[3].text = Locale.GetWrappedString("ABOUT_DEVELOPER", 28, false);
        texts[4].text = Locale.GetWrappedString("ABOUT_VISIT", 28, false);
        texts[5].text = Locale.GetWrappedString("ABOUT_CUSTOMER_SUPPORT", 28, false);
        texts[6].text = Locale.GetWrappedString("ABOUT_TERMS_OF_USE", 28, false);
        texts[7].text = Locale.GetWrappedString("ABOUT_PRIVACY_POLICY", 28, false);
        texts[8].text = Locale.GetWrappedString("CREDITS", 28, false);
        texts[9].text = Locale.GetWrappedString("CREDITS_CYTERA", 28, false);
        texts[10].text = Locale.GetWrappedString("CREDITS_CYTERA_TITLES", 66, false);
        texts[11].text = Locale.GetWrappedString("CREDITS_AMBER", 28, false);
        texts[12].text = Locale.GetWrappedString("CREDITS_AMBER_TITLES", 66, false);
        texts[13].text = Locale.GetWrappedString("ABOUT_UNITY", 28, false);
        // Button order in links must match OpenSupport, OpenTerms, OpenPrivacy, OpenCytera;
        // reordering the array in the scene swaps destinations.
        links[0].OnPress += OpenSupport;
        links[1].OnPress += OpenTerms;
        links[2].OnPress += OpenPrivacy;
        links[3].OnPress += OpenCytera;
        // num is the vertical gap between stacked elements; num2 shifts the first element down
        // from its placed local position.
        float num = 1f;
        float num2 = -3.5f;
        float x = elements[0].transform.localPosition.x;
        Vector3 localPosition2 = elements[0].transform.localPosition;
        elements[0].transform.localPosition = new Vector3(x, localPosition2.y + num2, elements[0].transform.localPosition.z);
        // num3 is the cursor: the bottom edge of the previous element in world space, then moved
        // down by the gap.
        float num3 = elements[0].transform.position.y - elements[0].GetComponent<Renderer>().bounds.extents.y;
        num3 -= num;
        // Each element is centered half its height below the cursor, then the cursor drops by its
        // full height plus the gap. Example: cursor 0, height 2, gap 1 puts the center at -1 and
        // the next cursor at -3. Every element needs a Renderer or GetComponent returns null and
        // this throws.
        for (int i = 1; i < elements.Length; i++)
        {
            float num4 = num3 - elements[i].GetComponent<Renderer>().bounds.extents.y;
            float x2 = elements[i].transform.position.x;
            Vector3 position2 = elements[i].transform.position;
            elements[i].transform.position = new Vector3(x2, num4, position2.z);
            num3 -= elements[i].GetComponent<Renderer>().bounds.size.y;
            num3 -= num;
        }
    }

    /// <summary>
    /// Scrollable height is the span from the highest top edge to the lowest bottom edge over all
    /// TextMesh and SpriteRenderer children, measured in world space.
    /// </summary>
    protected override float GetTextHeight()
    {
        // Both extremes start at the container's own y, so the result is never negative and an
        // empty container gives 0.
        float num = textContainer.transform.position.y;
        float num2 = textContainer.transform.position.y;
        TextMesh[] componentsInChildren = textContainer.GetComponentsInChildren<TextMesh>();
        for (int i = 0; i < componentsInChildren.Length; i++)
        {
            Bounds bounds = componentsInChildren[i].GetComponent<Renderer>().bounds;
            if (componentsInChildren[i].gameObject.transform.position.y + bounds.size.y / 2f > num)
            {
                num = componentsInChildren[i].gameObject.transform.position.y + bounds.size.y / 2f;
            }

            if (componentsInChildren[i].gameObject.transform.position.y - bounds.size.y / 2f < num2)
            {
                num2 = componentsInChildren[i].gameObject.transform.position.y - bounds.size.y / 2f;
            }
        }

        SpriteRenderer[] componentsInChildren2 = textContainer.GetComponentsInChildren<SpriteRenderer>();
        for (int j = 0; j < componentsInChildren2.Length; j++)
        {
            Bounds bounds2 = componentsInChildren2[j].GetComponent<Renderer>().bounds;
            if (componentsInChildren2[j].gameObject.transform.position.y + bounds2.size.y / 2f > num)
            {
                num = componentsInChildren2[j].gameObject.transform.position.y + bounds2.size.y / 2f;
            }

            if (componentsInChildren2[j].gameObject.transform.position.y - bounds2.size.y / 2f < num2)
            {
                num2 = componentsInChildren2[j].gameObject.transform.position.y - bounds2.size.y / 2f;
            }
        }

        return num - num2;
    }


    /// <summary>
    /// Locale prefixes are checked in order and the first match wins; unknown locales get the
    /// default page. Any "pt" locale maps to the pt_BR page.
    /// </summary>
    private string GetSupportURL()
    {
        string text = Locale.DetectLocale();
        if (text.StartsWith("ru"))
        {
            return "https://help.publisher.example/ru/Games/Cinderella-Free-Fall";
        }

        if (text.StartsWith("fr"))
        {
            return "https://help.publisher.example/fr/Games/Cinderella-Free-Fall";
        }

        if (text.StartsWith("it"))
        {
            return "https://help.publisher.example/it/Games/Cinderella-Free-Fall";
        }

        if (text.StartsWith("de"))
        {
            return "https://help.publisher.example/de/Games/Cinderella-Free-Fall";
        }

        if (text.StartsWith("es"))
        {
            return "https://help.publisher.example/es/Games/Cinderella-Free-Fall";
        }

        if (text.StartsWith("ja"))
        {
            return "https://help.publisher.example/ja/Games/Cinderella-Free-Fall";
        }

        if (text.StartsWith("ko"))
        {
            return "https://help.publisher.example/ko/Games/Cinderella-Free-Fall";
        }

        if (text.StartsWith("zh_TW"))
        {
            return "https://help.publisher.example/zh_TW/Games/Cinderella-Free-Fall";
        }

        if (text.StartsWith("zh_CN"))
        {
            return "https://help.publisher.example/zh_CN/Games/Cinderella-Free-Fall";
        }

        if (text.StartsWith("pt"))
        {
            return "https://help.publisher.example/pt_BR/Games/Cinderella-Free-Fall";
        }

        return "https://help.publisher.example/Games/Cinderella-Free-Fall";
    }

    /// <summary>
    /// Same prefix matching as the support page but with its own order; only the first match
    /// matters since prefixes do not overlap.
    /// </summary>
    private string GetTermsURL()
    {
        string text = Locale.DetectLocale();
        if (text.StartsWith("ru"))
        {
            return "https://terms.publisher.example/russian";
        }

        if (text.StartsWith("it"))
        {
            return "https://terms.publisher.example/italian";
        }

        if (text.StartsWith("es"))
        {
            return "https://terms.publisher.example/spanish-latin-american";
        }

        if (text.StartsWith("fr"))
        {
            return "https://terms.publisher.example/french";
        }

        if (text.StartsWith("pt"))
        {
            return "https://terms.publisher.example/brazilian-portuguese/";
        }

        if (text.StartsWith("de"))
        {
            return "https://terms.publisher.example/german";
        }

        if (text.StartsWith("ja"))
        {
            return "https://terms.publisher.example/japanese";
        }

        if (text.StartsWith("zh_TW"))
        {
            return "https://terms.publisher.example/chinese-traditional-taiwan";
        }

        if (text.StartsWith("zh_CN"))
        {
            return "https://terms.publisher.example/chinese-simplified";
        }

        if (text.StartsWith("ko"))
        {
            return "https://terms.publisher.example/korean";
        }

        return "https://terms.publisher.example";
    }

    private string GetPrivacyURL()
    {
        string text = Locale.DetectLocale();
        if (text.StartsWith("ru"))
        {
            return "https://privacy.publisher.example/privacy-policy-translations/russian";
        }

        if (text.StartsWith("it"))
        {
            return "https://privacy.publisher.example/privacy-policy-translations/italian";
        }

        if (text.StartsWith("es"))
        {
            return "https://privacy.publisher.example/privacy-policy-translations/spanish-latin-american";
        }

        if (text.StartsWith("fr"))
        {
            return "https://privacy.publisher.example/privacy-policy-translations/french";
        }

        if (text.StartsWith("pt"))
        {
            return "https://privacy.publisher.example/privacy-policy-translations/brazilian-portuguese/";
        }

        if (text.StartsWith("de"))
        {
            return "https://privacy.publisher.example/privacy-policy-translations/german";
        }

        if (text.StartsWith("ja"))
        {
            return "https://privacy.publisher.example/privacy-policy-translations/japanese";
        }

        if (text.StartsWith("zh_TW"))
        {
            return "https://privacy.publisher.example/privacy-policy-translations/chinese-traditional-taiwan";
        }

        if (text.StartsWith("zh_CN"))
        {
            return "https://privacy.publisher.example/privacy-policy-translations/chinese-simplified";
        }

        if (text.StartsWith("ko"))
        {
            return "https://privacy.publisher.example/privacy-policy-translations/korean";
        }

        return "https://privacy.publisher.example";
    }

    /// <summary>
    /// The scroll camera is disabled while the confirmation window is up so drags do not scroll the
    /// list behind it; both the cancel and confirm paths re-enable it.
    /// </summary>
    public void OpenSupport()
    {
        scrollCamera.enabled = false;
        Singleton<UIManager>.Instance.ShowInteractiveWindow<SureExit>(delegate
        {
            scrollCamera.enabled = true;
        }, delegate
        {
            OpenUrl(GetSupportURL());
        });
    }

    public void OpenTerms()
    {
        scrollCamera.enabled = false;
        Singleton<UIManager>.Instance.ShowInteractiveWindow<SureExit>(delegate
        {
            scrollCamera.enabled = true;
        }, delegate
            {
                OpenUrl(GetTermsURL());

            }
            );
    }

    public void OpenPrivacy()
    {
        scrollCamera.enabled = false;
        Singleton<UIManager>.Instance.ShowInteractiveWindow<SureExit>(delegate
        {
            scrollCamera.enabled = true;
        }, delegate
        {
            OpenUrl(GetPrivacyURL());
        });
    }

    public void OpenCytera()
    {
        scrollCamera.enabled = false;
        // Unlike the other links, this compares the exact current locale rather than a detected
        // prefix, so only "ru_RU" gets the Russian site.
        if (Locale.currentLocale == "ru_RU")
        {
            Singleton<UIManager>.Instance.ShowInteractiveWindow<SureExit>(delegate
            {
                scrollCamera.enabled = true;
            }, delegate
            {
                OpenUrl("http://ru.publisher.example");
            });
        }
        else
        {
            Singleton<UIManager>.Instance.ShowInteractiveWindow<SureExit>(delegate
            {
                scrollCamera.enabled = true;
            }, delegate
            {
                OpenUrl("https://www.publisher.example");
            });
        }
    }

    /// <summary>
    /// Re-enables scrolling before leaving, since the confirm path of the exit dialog otherwise
    /// never restores the camera.
    /// </summary>
    public void OpenUrl(string url)
    {
        scrollCamera.enabled = true;
        Application.OpenURL(url);
    }

    /// <summary>
    /// Editor-only aid: draws each element's renderer bounds so the stacking gaps can be checked
    /// when the object is selected.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        for (int i = 0; i < elements.Length; i++)
        {
            Gizmos.color = Color.red;
            Vector3 position = elements[i].transform.position;
            Gizmos.DrawWireCube(position, elements[i].GetComponent<Renderer>().bounds.size);
        }
    }

    protected string GetAppVersionString()
    {
        return NotificationsBinding.Native_GetVersionString();
    }
}
