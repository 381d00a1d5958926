using UnityEngine;

	/// <summary>
	/// Build settings.
	/// </summary>
	public class BuildSettings : MonoBehaviour 
	{

        /// <summary>
        /// Ends with a dot so appended names form dotted identifiers.
        /// </summary>
        public static string ApplicationId = "cytera.cinderellafreefall.";

    }
