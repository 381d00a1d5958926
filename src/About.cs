/*
 * Builds a scrollable About and credits screen: on start it fills localized texts, wires four link
 * buttons and stacks layout elements vertically, and it reports the content height to the
 * scrolling base class. Each link button first opens a SureExit confirmation window, turning the
 * scroll camera off while it shows, and both of the window's callbacks turn it back on. Link
 * targets are chosen by matching the detected locale against prefixes, falling back to a page with
 * no language. Start assumes the inspector arrays hold at least fourteen texts, four links and one
 * element.
 */
using UnityEngine;

public class About : UIScrollableText
{
    /// <summary>
    /// Filled by index in Start, so slots 0 to 13 must hold the text objects in the same order as
    /// the locale keys assigned there.
    /// </summary>
    public TextMesh[] texts;

    /// <summary>
    /// Stacked top to bottom in array order; each entry needs a Renderer, because Start and
    /// OnDrawGizmosSelected read its bounds.
    /// </summary>
    public GameObject[] elements;

    public UIButton[] links;

    protected override void Start()
    {
        base.Start();
        // Wrap widths differ by role: 24 for the title and version lines, 66 for the two title
        // lists, 28 for the rest.
        texts[0].text = Locale.GetWrappedString("ABOUT_TITLE", 24, false);
        // The %1 placeholder in the localized string is replaced with the native version string,
        // so a template like "Version %1" becomes "Version 1.2".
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
        // gap is the vertical gap between stacked elements; firstOffset shifts the first element down
        // from its placed local position.
        float gap = 1f;
        float firstOffset = -3.5f;
        Vector3 firstPos = elements[0].transform.localPosition;
        // Only the first element is offset, and in local space; every later position is derived
        // from this element's resulting world bounds.
        elements[0].transform.localPosition = new Vector3(firstPos.x, firstPos.y + firstOffset, firstPos.z);
        // cursor is the bottom edge of the previous element in world space, then moved down by the
        // gap.
        float cursor = elements[0].transform.position.y - elements[0].GetComponent<Renderer>().bounds.extents.y;
        cursor -= gap;
        for (int i = 1; i < elements.Length; i++)
        {
            // Subtracting half the height puts this element's top edge on the cursor. Example:
            // first element at world y 0 with extent 0.5 gives a cursor of -1.5; a next element 2
            // tall is centred at -2.5 and the cursor moves to -4.5 for the one after.
            float centerY = cursor - elements[i].GetComponent<Renderer>().bounds.extents.y;
            Vector3 position = elements[i].transform.position;
            // Only y changes; x and z stay where the element was placed in the scene.
            elements[i].transform.position = new Vector3(position.x, centerY, position.z);
            cursor -= elements[i].GetComponent<Renderer>().bounds.size.y;
            cursor -= gap;
        }
    }

    protected override float GetTextHeight()
    {
        // Top and bottom both start at the container's own y, so the measured span always includes
        // that point, and with no active children the height is 0.
        float top = textContainer.transform.position.y;
        float bottom = textContainer.transform.position.y;
        // This overload finds only active TextMesh components, including one on the container
        // itself, so hidden texts add no height.
        TextMesh[] textMeshes = textContainer.GetComponentsInChildren<TextMesh>();
        for (int i = 0; i < textMeshes.Length; i++)
        {
            Bounds bounds = textMeshes[i].GetComponent<Renderer>().bounds;
            // Each child's transform y is treated as its vertical centre, with half the bounds
            // height above and below. Example: container at 0 and one text at -2 that is 1 tall
            // gives top 0, bottom -2.5 and a height of 2.5.
            if (textMeshes[i].gameObject.transform.position.y + bounds.size.y / 2f > top)
            {
                top = textMeshes[i].gameObject.transform.position.y + bounds.size.y / 2f;
            }

            if (textMeshes[i].gameObject.transform.position.y - bounds.size.y / 2f < bottom)
            {
                bottom = textMeshes[i].gameObject.transform.position.y - bounds.size.y / 2f;
            }
        }

        // Sprites widen the same span by the same rule, so images inside the container also count
        // toward the scroll height.
        SpriteRenderer[] sprites = textContainer.GetComponentsInChildren<SpriteRenderer>();
        for (int j = 0; j < sprites.Length; j++)
        {
            Bounds bounds2 = sprites[j].GetComponent<Renderer>().bounds;
            if (sprites[j].gameObject.transform.position.y + bounds2.size.y / 2f > top)
            {
                top = sprites[j].gameObject.transform.position.y + bounds2.size.y / 2f;
            }

            if (sprites[j].gameObject.transform.position.y - bounds2.size.y / 2f < bottom)
            {
                bottom = sprites[j].gameObject.transform.position.y - bounds2.size.y / 2f;
            }
        }

        return top - bottom;
    }


    private string GetSupportURL()
    {
        // The first matching prefix wins. zh_TW and zh_CN are tested as full prefixes, so a bare
        // zh or another Chinese locale gets the default page, and any pt locale goes to the pt_BR
        // page.
        string locale = Locale.DetectLocale();
        if (locale.StartsWith("ru"))
        {
            return "https://help.publisher.example/ru/Games/Cinderella-Free-Fall";
        }

        if (locale.StartsWith("fr"))
        {
            return "https://help.publisher.example/fr/Games/Cinderella-Free-Fall";
        }

        if (locale.StartsWith("it"))
        {
            return "https://help.publisher.example/it/Games/Cinderella-Free-Fall";
        }

        if (locale.StartsWith("de"))
        {
            return "https://help.publisher.example/de/Games/Cinderella-Free-Fall";
        }

        if (locale.StartsWith("es"))
        {
            return "https://help.publisher.example/es/Games/Cinderella-Free-Fall";
        }

        if (locale.StartsWith("ja"))
        {
            return "https://help.publisher.example/ja/Games/Cinderella-Free-Fall";
        }

        if (locale.StartsWith("ko"))
        {
            return "https://help.publisher.example/ko/Games/Cinderella-Free-Fall";
        }

        if (locale.StartsWith("zh_TW"))
        {
            return "https://help.publisher.example/zh_TW/Games/Cinderella-Free-Fall";
        }

        if (locale.StartsWith("zh_CN"))
        {
            return "https://help.publisher.example/zh_CN/Games/Cinderella-Free-Fall";
        }

        if (locale.StartsWith("pt"))
        {
            return "https://help.publisher.example/pt_BR/Games/Cinderella-Free-Fall";
        }

        // Locales matching none of the prefixes above, English included, get the page without a
        // language segment.
        return "https://help.publisher.example/Games/Cinderella-Free-Fall";
    }

    private string GetTermsURL()
    {
        // Same prefix rule as the support link; any es locale maps to the Latin American page and
        // any pt locale to the Brazilian one.
        string locale = Locale.DetectLocale();
        if (locale.StartsWith("ru"))
        {
            return "https://terms.publisher.example/russian";
        }

        if (locale.StartsWith("it"))
        {
            return "https://terms.publisher.example/italian";
        }

        if (locale.StartsWith("es"))
        {
            return "https://terms.publisher.example/spanish-latin-american";
        }

        if (locale.StartsWith("fr"))
        {
            return "https://terms.publisher.example/french";
        }

        if (locale.StartsWith("pt"))
        {
            return "https://terms.publisher.example/brazilian-portuguese/";
        }

        if (locale.StartsWith("de"))
        {
            return "https://terms.publisher.example/german";
        }

        if (locale.StartsWith("ja"))
        {
            return "https://terms.publisher.example/japanese";
        }

        if (locale.StartsWith("zh_TW"))
        {
            return "https://terms.publisher.example/chinese-traditional-taiwan";
        }

        if (locale.StartsWith("zh_CN"))
        {
            return "https://terms.publisher.example/chinese-simplified";
        }

        if (locale.StartsWith("ko"))
        {
            return "https://terms.publisher.example/korean";
        }

        return "https://terms.publisher.example";
    }

    private string GetPrivacyURL()
    {
        // Uses the same locale matching as the terms lookup, with the same fallbacks; only the
        // target pages differ.
        string locale = Locale.DetectLocale();
        if (locale.StartsWith("ru"))
        {
            return "https://privacy.publisher.example/privacy-policy-translations/russian";
        }

        if (locale.StartsWith("it"))
        {
            return "https://privacy.publisher.example/privacy-policy-translations/italian";
        }

        if (locale.StartsWith("es"))
        {
            return "https://privacy.publisher.example/privacy-policy-translations/spanish-latin-american";
        }

        if (locale.StartsWith("fr"))
        {
            return "https://privacy.publisher.example/privacy-policy-translations/french";
        }

        if (locale.StartsWith("pt"))
        {
            return "https://privacy.publisher.example/privacy-policy-translations/brazilian-portuguese/";
        }

        if (locale.StartsWith("de"))
        {
            return "https://privacy.publisher.example/privacy-policy-translations/german";
        }

        if (locale.StartsWith("ja"))
        {
            return "https://privacy.publisher.example/privacy-policy-translations/japanese";
        }

        if (locale.StartsWith("zh_TW"))
        {
            return "https://privacy.publisher.example/privacy-policy-translations/chinese-traditional-taiwan";
        }

        if (locale.StartsWith("zh_CN"))
        {
            return "https://privacy.publisher.example/privacy-policy-translations/chinese-simplified";
        }

        if (locale.StartsWith("ko"))
        {
            return "https://privacy.publisher.example/privacy-policy-translations/korean";
        }

        return "https://privacy.publisher.example";
    }

    public void OpenSupport()
    {
        // Stays off while the confirmation window is open; the first callback only turns it back
        // on, and the second opens the support page through OpenUrl, which also turns it back on.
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
        // Same confirmation flow as OpenSupport, opening the terms page instead.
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
        // Same confirmation flow as OpenSupport, opening the privacy page instead.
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
        // Compares the exact currentLocale value rather than a DetectLocale prefix, so only ru_RU
        // gets the Russian site and other Russian locales get the default one.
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

    public void OpenUrl(string url)
    {
        // Re-enabled here so the path through the second callback also leaves the camera on before
        // the external link opens.
        scrollCamera.enabled = true;
        Application.OpenURL(url);
    }

    private void OnDrawGizmosSelected()
    {
        // Editor aid: draws each element's renderer-bounds size as a red wire box around its
        // transform position, for checking the stacking done in Start.
        for (int i = 0; i < elements.Length; i++)
        {
            Gizmos.color = Color.red;
            Vector3 position = elements[i].transform.position;
            Gizmos.DrawWireCube(position, elements[i].GetComponent<Renderer>().bounds.size);
        }
    }

    protected string GetAppVersionString()
    {
        // Read from the native notifications binding rather than from Unity; it fills the %1
        // placeholder in the version line.
        return NotificationsBinding.Native_GetVersionString();
    }
}
