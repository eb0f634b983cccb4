/*
 * Holds the startup settings in GameArguments and a step-through debug gate in BreakStep. The gate
 * is active only when policy includes EntryLogPolicy.StepByStep.
 */
using System.Collections;
using System.Collections.Generic;
using pure.ui;
using UnityEngine;

namespace pure.assetdb
{
	[System.Serializable]
	public class GameArguments
	{
		public string androidPackage;
		public string[] configURIs = new string[0];
		public string[] assemblies = new string[0];
		public EntryLogPolicy entryLog;
		public AssetLogPolicy assetLog;

		public AssetReadMode readMode;

		public string activity = "main.GameActivity";
		public pure.net.ServerMode serverMode;
		[refactor.EnumFlag] public BindMethod bindMethod;
		public AssetLoadMethod animLoadMethod;
		public bool bindAsync;
		public bool pcDebuging;
		public bool forceNoNewwork;
		public LayerSetting_Dll layerSetting;
		public int uriIndex;

		[refactor.Asset(typeof(pure.database.ConfigureData_Dll), "asset")]
		public string configData = string.Empty;

		[System.NonSerialized]
		public GameObject root;

		public string GetConfigURL()
		{
			// An index outside configURIs yields the placeholder "__none_config_uri__" rather than
			// throwing.
			if (uriIndex < 0 || uriIndex >= configURIs.Length) return "__none_config_uri__";
			return configURIs[uriIndex];
		}

		public string entrance;
	}
}

namespace pure.assetdb
{
	public static class BreakStep
	{
		/// <summary>
		/// Pause clears this flag and waits; other code must set it back to true to resume.
		/// </summary>
		public static bool nextStep = true;
		public static EntryLogPolicy policy = default;
		static IValueField<string> s_text;
		private static readonly HashSet<Object> s_locked = new HashSet<Object>();

		public static void SetText(IValueField<string> s)
		{
			s_text = s;
		}
		
		public static void Lock(Object o)
		{
			if ((policy & EntryLogPolicy.StepByStep) == 0) return;
			s_locked.Add(o);
		}

		public static void Unlock(Object o)
		{
			if ((policy & EntryLogPolicy.StepByStep) == 0) return;
			s_locked.Remove(o);
		}

		/// <summary>
		/// Waits only while at least one object is locked. It shows msg through the text field if
		/// one was set, then yields every frame until nextStep is true again.
		/// </summary>
		public static IEnumerator Pause(string msg)
		{
			if ((policy & EntryLogPolicy.StepByStep) == 0) yield break;
			if (s_locked.Count == 0) yield break;
			Debug.Log("Pause: " + msg);
			if (s_text != null)
			{
				s_text.SetValue(msg);
			}

			nextStep = false;
			while (!nextStep)
			{
				yield return null;
			}
		}
	}
}
