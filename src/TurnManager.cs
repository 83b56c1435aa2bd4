/*
 * Drives two independent turn timers: from Start, one coroutine fires a player turn every five
 * seconds and another a monster turn every three, each firing once immediately. Each tick replaces
 * TurnId with a fresh GUID and, unless the game is paused, broadcasts TurnPassed or
 * TurnPassedMonster to this object and all its children.
 */
using System.Collections;
using System;
using UnityEngine;

public class TurnManager : MonoBehaviour
{
    #region Variables

    public const int TurnDuration = 5;
    public const int TurnDurationMonster = 3;
    private static TurnManager _privateInstance = null;

    #endregion Variables

    #region Properties

    public static TurnManager Instance
    {
        get
        {
            if (_privateInstance == null)
            {
                _privateInstance = (TurnManager)FindObjectOfType(typeof(TurnManager));
            }
            return _privateInstance;
        }
    }

    public Transform MyTransform { get; set; }

    public string TurnId { get; set; }

    #endregion Properties

    #region Methods

    public void StartTurnManager()
    {
        // Each call starts another pair of loops, so a second call doubles the tick rate.
        StartCoroutine(RunPlayerTurnPassed());
        StartCoroutine(RunMonsterTurnPassed());
    }

    private void Awake()
    {
        MyTransform = transform;
    }

    private void MonsterTurnPassed()
    {
        // TurnId changes even while paused, so a new id alone does not show that a turn was
        // broadcast.
        TurnId = Guid.NewGuid().ToString();

        if (!Global.Instance.GamePaused)
        {
            BroadcastMessage("TurnPassedMonster", SendMessageOptions.DontRequireReceiver);
        }
    }

    private void PlayerTurnPassed()
    {
        TurnId = Guid.NewGuid().ToString();

        if (!Global.Instance.GamePaused)
        {
            BroadcastMessage("TurnPassed", SendMessageOptions.DontRequireReceiver);
        }
    }

    private IEnumerator RunMonsterTurnPassed()
    {
        while (true)
        {
            MonsterTurnPassed();
            yield return new WaitForSeconds(TurnDurationMonster);
        }
    }

    private IEnumerator RunPlayerTurnPassed()
    {
        while (true)
        {
            PlayerTurnPassed();
            yield return new WaitForSeconds(TurnDuration);
        }
    }

    private void Start()
    {
        StartTurnManager();
    }

    #endregion Methods
}
