// Stand-in for R.E.P.O.'s enemies, not the game: an enemy's parent places it through SemiFunc.EnemySpawn once
// it is set up, despawns it when its spawned time runs out and brings it back when its despawned time does.
using System.Collections.Generic;
using UnityEngine;

public class Enemy : MonoBehaviour
{
    internal readonly List<int> players = new List<int>();

    public void EnemyTeleported(Vector3 position) => transform.position = position;

    public void PlayerAdded(int photonID) => players.Add(photonID);
}

public class EnemyStateInvestigate : MonoBehaviour
{
    internal Vector3 onInvestigateTriggeredPosition;

    public void Set(Vector3 position, bool pathfindOnly)
    {
        onInvestigateTriggeredPosition = position;
        Debug.Log($"[game] {name} investigates {position}");
    }
}

public class EnemyParent : MonoBehaviour
{
    internal Enemy Enemy;
    internal bool SetupDone;
    internal bool Spawned;
    internal float SpawnedTimer;
    internal float SpawnedTimeMax = 60f;
    public float DespawnedTimer;

    private void Awake() => Enemy = GetComponentInChildren<Enemy>();

    private void Update()
    {
        if (!SetupDone) return;
        if (!Spawned)
        {
            if (DespawnedTimer > 0 && (DespawnedTimer -= Time.deltaTime) > 0) return;
            Spawned = true;
            SpawnedTimer = SpawnedTimeMax;
            Enemy.gameObject.SetActive(true);
            SemiFunc.EnemySpawn(Enemy);
            Debug.Log($"[game] {Enemy.name} spawned at {Enemy.transform.position}");
            return;
        }
        SpawnedTimer -= Time.deltaTime;
        if (SpawnedTimer <= 0) Despawn();
    }

    private void Despawn()
    {
        Spawned = false;
        DespawnedTimer = 30f;
        Enemy.gameObject.SetActive(false);
        Debug.Log($"[game] {Enemy.name} despawned");
    }
}
