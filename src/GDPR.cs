/*
 * Asks the Android activity for the device's country code and reports whether it is one of the
 * listed two-letter codes.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class GDPR : MonoBehaviour
{
    public static string GetCountryCode()
    {
        AndroidJavaClass jc = new AndroidJavaClass("com.pelrinia.spiral.SpiralActivity");

        return jc.CallStatic<string>("Static_GetCountryCode");
    }
    static string[] subjectCountries = {"AT","BE","BG","HR","CY","CZ","DK","EE","FI","FR","DE","GR",
                                         "HU","IE","IT","LV","LT","LU","MT","NL","PL","PT","RO","SK",
                                         "SI","ES","SE","GB" };
    public static bool IsSubject()
    {
        string countryCode = GetCountryCode();
        // Array.Find returns null when nothing matches, so an unlisted or null code yields false;
        // matching is exact and case-sensitive, so "at" would not match "AT".
        string result = System.Array.Find(subjectCountries, (string obj) => {
            return countryCode == obj;
        });
        bool isSubject = false;
        if(!string.IsNullOrEmpty(result))
        {
            isSubject = true;
        }
        return isSubject;
    }
}
