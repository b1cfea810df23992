using UnityEngine;
using System;
using System.Collections.Generic;
using Delegates;
using GameMessages;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using System.Linq;

/// <summary>
/// Static state kept across scene loads. Nothing here is reset by itself, so values from the last
/// match stay until overwritten.
/// </summary>
public class GameRuntimeMP
{
	//In game second scene random Info
	public static RpcSceneInitialize SceneInitialize;

	//In game game data
	public static CmdLogin GameLogin;

	//In game game data
	public static RpcGameOverRanks GameOverRanks;

	//In game game data
	public static RpcGameOverSelfRank GameOverSelfRank;
	
	//In game game data
	public static RpcGameOver GameOver;
	
	//Rewards
	public static HttpResponseGameRewards GameRewards;
	
	//Rewards
	public static HttpResponseExchangeRewards GuideRewards;
	
	//Game Enter Time
	public static DateTime EnterGameTime;

	//Guide step
	public static int GuideID;

	//Player name for create
	public static string PlayerName;

	//Load game from loading
	public static bool LoadFromLoading = false;

	//Witness Mode
	public static bool WitnessMode = false;

	//Is Team Mode
	public static bool TeamMode = false;
	
	//Has showed the Notice
	public static bool IsNoticeShowed = false;
	
	//Store new notification state
	public static bool[] NewFansNotificationState;

	/// <summary>
	/// Keyed by area id; the values are ping numbers.
	/// </summary>
	public static Dictionary<int, int> AreaPings = new Dictionary<int, int>();
}
