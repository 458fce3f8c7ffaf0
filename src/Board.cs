using UnityEngine;
using System.Collections.Generic;
using FishNet;
using FishNet.Object;

public class Board : NetworkBehaviour
{
    [SerializeField] private GameObject _tilePrefab;

    [SerializeField] private Vector3 input;
    [SerializeField] private float Roatation;

    private List<List<int>> defaultTypes;


    private void Start()
    {
        if (InstanceFinder.IsServer)
        {
            Debug.Log("GEN 1");
        }
    }

    public override void Awake()
    {
        setupTypes();
    }


    void Update()
    {

    }

    private int CheckType(int z, int x)
    {
        return defaultTypes[z][x];
    }

    [ServerRpc(RequireOwnership = false)] //So that the server/clients can spawn in tiles
    void GenerateTileServer()
    {
        Debug.Log("Server Check");

        Vector3 origin = transform.position + input;
        Vector3 tilePosition = input;
        List<Tile> lastRow = new List<Tile>(); //Need to link each tile to the one before it in a row, and the ones either side of it on the row before
                                               //These variables store the last row created, and the current row being made

        for (int z = 0; z < 8; z++)
        {
            float zOffset = 0.875f * z;

            List<Tile> thisRow = new List<Tile>();

            for (int x = 0; x < 8; x++)
            {
                float xOffset = ((z % 2) / 2.0f) + x;

                tilePosition.Set(origin.x + xOffset, origin.y, zOffset + origin.z);

                //Instansiate the object and Refrence the Tile script.
                GameObject tileObj = Instantiate(_tilePrefab, tilePosition, Quaternion.identity);
                Debug.Log($"Spawned character {tileObj}");
                Tile spawnedTile = tileObj.GetComponent<Tile>();

                Debug.Log($"Spawned tile {spawnedTile}");

                BootstrapNetworkManager.SpawnObj(tileObj); //Spawn them in.

                ClientStoreTile(spawnedTile,x,z, tilePosition, lastRow, thisRow);

                spawnedTile.name = $"Tile {x} {z}"; //To make keeping track of the stuff easier
                Debug.Log("Spawned tile name " + spawnedTile.name + " on " + tileObj.name);

                thisRow.Add(spawnedTile);
            }
            lastRow.Clear();
            lastRow.AddRange(thisRow);

        }

    }

    void ClientStoreTile(Tile spawnedTile, int x, int z, Vector3 tilePosition, List<Tile> lastRow, List<Tile> thisRow){

        Debug.Log("OBSERVER CHECK");

        Vector3 origin = transform.position + input;

        spawnedTile.transform.RotateAround(origin, Vector3.up, Roatation);

        spawnedTile.name = $"Tile {x} {z}"; //To make keeping track of the stuff easier
        spawnedTile.gameObject.name = $"Tile {x} {z}";
        
        if (z > 0)
        {
            int zMod = (z % 2) - 1; //0 on odd rows, -1 on even rows

            if (zMod == 0 || x > 0)
            {
                spawnedTile.SetAdjacency("SL", lastRow[zMod + x], true); //Straight left to the one from the last row
                //Use a modifier so that it doesnt link to the one straight above the second time/
            }
            if (zMod == -1 || x < 7)
            {
                spawnedTile.SetAdjacency("SR", lastRow[zMod + 1 + x], true); //Straight right depending on the cycle
            }
        }
        if (x > 0)
        {
            spawnedTile.SetAdjacency("L", thisRow[x - 1], true); //And link it to the one before it in the same row
        }

        spawnedTile.SetType(CheckType(z, x));
    }

    public void GenerateBoard()
    {
        Debug.Log("GEN 3");
        GenerateTileServer();
    }

    private void setupTypes()
    {
        List<List<int>> Types = new List<List<int>>();
        for (int x = 0; x < 8; x++)
        {
            Types.Add(new List<int>()
            {
                { 0 },
                { 0 },
                { 1 },
                { 1 },
                { 1 },
                { 1 },
                { 1 },
                { 0 }
            }) ;
            Types.Add(new List<int>()
            {
                { 0 },
                { 1 },
                { 1 },
                { 0 },
                { 0 },
                { 0 },
                { 1 },
                { 0 }

            });
            Types.Add(new List<int>()
            {
                { 0 },
                { 1 },
                { 0 },
                { 1 },
                { 0 },
                { 0 },
                { 1 },
                { 0 }
            });
            Types.Add(new List<int>()
            {
                { 1 },
                { 0 },
                { 0 },
                { 2 },
                { 0 },
                { 0 },
                { 1 },
                { 0 }
            });
            Types.Add(new List<int>()
            {
                { 1 },
                { 0 },
                { 0 },
                { 0 },
                { 3 },
                { 0 },
                { 1 },
                { 0 }
            });
            Types.Add(new List<int>()
            {
                { 1 },
                { 0 },
                { 0 },
                { 0 },
                { 1 },
                { 0 },
                { 1 },
                { 0 }
            });
            Types.Add(new List<int>()
            {
                { 0 },
                { 1 },
                { 0 },
                { 0 },
                { 0 },
                { 1 },
                { 1 },
                { 0 }
            });
            Types.Add(new List<int>()
            {
                { 0 },
                { 1 },
                { 1 },
                { 1 },
                { 1 },
                { 1 },
                { 1 },
                { 0 }
            });
        }
        defaultTypes = Types;
    }
}
