/*
 * A ScriptableObject asset describing one level: name, flag, scene, experience and gold rewards,
 * player cost limit, achievement id and enemy formation data. Every field except ExpReward has a
 * setter.
 */
using UnityEngine;

public class LevelBananaData : ScriptableObject {

	/// <summary>
	/// Unity stores the chosen value as its integer, so reordering these names changes what saved
	/// assets point to.
	/// </summary>
	public enum sceneNames{Desert,Island,River,Snow,Woods,Beach,Volcano,Town};
	//---------------------------------------------- PROPERTIES -------------------------------------------------------------

	//-------------------> Data ------------------//
	[SerializeField] private string _name;
	[SerializeField] private Sprite _flag;
	[SerializeField] private sceneNames _scene;
	[SerializeField] private int _expReward;
	[SerializeField] private int _goldReward;
	[SerializeField] private int _playerCostLimit;
	[SerializeField] private string _achievementId;

	//-------------------> Grid Data ------------------//
	[SerializeField] private GridFormationData _gridFormation;

	//--------------------------------------------- ACCESORS --------------------------------------------------------------
	public string Name
	{
		get { return _name; }
		set{ _name = value; }
	}
	public sceneNames Scene
	{
		get { return _scene; }
		set{ _scene = value; }
	}
	public GridFormationData GridFormation
	{
		get { return _gridFormation; }
		set{ _gridFormation = value;}
	}
	public int ExpReward
	{
		get { return _expReward; }
	}
	public int GoldReward
	{
		get { return _goldReward; }
		set{ _goldReward = value; }
	}
	public int PlayerCostLimit
	{
		get { return _playerCostLimit; }
		set{ _playerCostLimit = value; }
	}
	public Sprite Flag
	{
		get { return _flag; }
		set{ _flag = value; }
	}
	public string AchievementId
	{
		get { return _achievementId; }
		set{ _achievementId = value; }
	}
}
