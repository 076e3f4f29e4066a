/*
 * Runs a 4 by 4 merge puzzle: Play starts a coroutine that loops forever, dispatching on the state
 * field to seed two tiles, read a key press or swipe, slide and merge tiles, spawn a new tile and
 * test whether any move remains. The tiles list holds each tile's Row/Col cell and Power level,
 * but empty-cell and neighbour checks use 2D raycasts, so they depend on tile colliders having
 * reached their cells. A merge marks the moving tile Removed and raises its partner's Power;
 * Refresh despawns removed tiles after the tween and raises Succeed before CheckingMatches clears
 * the flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace SOLLAZO.Controllers.Game {

/// <summary>Controller, which represent grid view of the game.</summary>
public sealed class GridManager : MonoBehaviour {
    #region Event
    /// <summary>
    /// Each event starts with an empty handler, so it can be raised with no subscribers and no null
    /// check. Succeed passes the merged tile, its Index, the Index it absorbed and its new Power.
    /// </summary>
    public event Action<Tile, int> Spawned = (_, __) => {};
    public event Action<Tile, int, int, int> Succeed = (tile, index1, index2, power) => {};
    public event Action Finished = () => {};
    public event Action GameOvered = () => {};
    #endregion

    /// <summary>
    /// CanUpgrade refuses a tile already at this Power, so a 16 and 16 can still make 17 but Power
    /// never goes past 17.
    /// </summary>
    private const int MaxValue = 17;

    private const int Rows = 4;

    private const int Cols = 4;

    /// <summary>Offset horizontal spacing (eyeballing it).</summary>
    private const float HorizontalSpacingOffset = -1.65f;

    /// <summary>Offset vertical spacing (eyeballing it).</summary>
    private const float VerticalSpacingOffset = 1.65f;

    /// <summary>Space between grid items.</summary>
    private const float BorderSpacing = 0.1f;

    /// <summary>How far does the finger have to travel for us to consider it a swipe?</summary>
    private const float MinSwipeDistance = 10;

    /// <summary>Prefab of grid "nothing" item.</summary>
    [SerializeField] private Tile noTile;

    /// <summary>Prefab of grid tile item.</summary>
    [SerializeField] private GameObject tilePrefab;

    /// <summary>Possible States of game.</summary>
    private enum State {
        None,
        Loaded,
        WaitingForInput,
        CheckingMatches,
        GameOver
    }
    /// <summary>
    /// Starting in Loaded means the first pass of Process seeds two tiles as soon as Play is
    /// called.
    /// </summary>
    private State state = State.Loaded;
    /// <summary>
    /// Kept across frames: written when a touch begins and read when that touch ends.
    /// </summary>
    private Vector2 touchStartPosition = Vector2.zero;

    private List<Tile> tiles = new List<Tile>();

    /// <summary>
    /// Only ever incremented, even by Reset, so each spawned tile gets a new Index, the first one
    /// being 1.
    /// </summary>
    private int tileCounter = 0;

    /// <summary>
    /// Each call starts its own Process loop.
    /// </summary>
    public void Play() {
        StartCoroutine(Process());
    }

    /// <summary>
    /// There is no exit: every pass runs the handler for the current state, and the handlers move
    /// the game on by assigning state. None does nothing, so after GameOver the loop idles until
    /// Reset sets Loaded again.
    /// </summary>
    private IEnumerator Process() {
        while (true) {
            switch (state) {
            case State.None:
                yield return OnStateNone();
                break;
            case State.Loaded:
                yield return OnStateLoaded();
                break;
            case State.WaitingForInput:
                // Phones use swipes; every other platform reads the named Input buttons.
                if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
                    yield return OnStateWaitingForTouch();
                } else {
                    yield return OnStateWaitingForInput();
                }
                break;
            case State.CheckingMatches:
                yield return OnStateCheckingMatches();
                break;
            case State.GameOver:
                yield return OnStateGameOver();
                break;
            }
        }
    }

    /// <summary>
    /// Returns pooled tiles and sends the loop back to Loaded, which seeds a fresh board on its
    /// next pass.
    /// </summary>
    public void Reset() {
        foreach (var tile in tiles) {
            SimplePool.Despawn(tile.gameObject);
        }
        tiles.Clear();
        state = State.Loaded;
    }

    #region State

    /// <summary>Idle state, it does nothing - good for unit testing</summary>
    IEnumerator OnStateNone() {
        yield break;
    }

    /// <summary>Setup level and start game.</summary>
    IEnumerator OnStateLoaded() {

        // Set before the two spawns, so that the next pass waits for input.
        state = State.WaitingForInput;
        GenerateRandomTile();
        GenerateRandomTile();

        yield break;
    }

    IEnumerator OnStateWaitingForInput() {

        var animate = false;

        if (Input.GetButtonDown("Left")) {
            animate = MoveTilesLeft();
        } else if (Input.GetButtonDown("Right")) {
            animate = MoveTilesRight();
        } else if (Input.GetButtonDown("Up")) {
            animate = MoveTilesUp();
        } else if (Input.GetButtonDown("Down")) {
            animate = MoveTilesDown();
        }
        if (animate) {
            // Waits for the slide tween and the despawn of merged tiles before CheckingMatches
            // spawns the next tile.
            yield return Refresh(tiles);
            // A Reset during the animation has already sent the loop to Loaded.
            if (state == State.WaitingForInput) state = State.CheckingMatches;
        }

        // Reset and Quit are read on every pass, whether or not a move happened.
        if (Input.GetButtonDown("Reset")) {
            Reset();
        } else if (Input.GetButtonDown("Quit")) {
            Application.Quit();
        }
    }

    IEnumerator OnStateWaitingForTouch()
    {
        // Only the first touch is tracked.
        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                touchStartPosition = Input.GetTouch(0).position;
            }
        }

        // Acts only in the frame the touch lifts; earlier frames only record where it started.
        if (Input.touchCount == 0 || Input.GetTouch(0).phase != TouchPhase.Ended) yield break;

        var swipeDistance = Input.GetTouch(0).position - touchStartPosition;
        // Drags shorter than 10 pixels count as taps and are ignored.
        if (swipeDistance.magnitude < MinSwipeDistance) yield break;

        swipeDistance.Normalize();

        // After normalizing, a swipe counts only if its cross-axis part is under 0.5, meaning
        // within 30 degrees of an axis. A swipe of (30, 40) becomes (0.6, 0.8); neither part is
        // under 0.5, so no branch matches and nothing moves.
        if (swipeDistance.y > 0 && swipeDistance.x > -0.5f && swipeDistance.x < 0.5f)
        {
            if (MoveTilesUp())
            {
                yield return Refresh(tiles);
                if (state == State.WaitingForInput) state = State.CheckingMatches;
            }
        }
        else if (swipeDistance.y < 0 && swipeDistance.x > -0.5f && swipeDistance.x < 0.5f)
        {
            if (MoveTilesDown())
            {
                yield return Refresh(tiles);
                if (state == State.WaitingForInput) state = State.CheckingMatches;
            }
        }
        else if (swipeDistance.x > 0 && swipeDistance.y > -0.5f && swipeDistance.y < 0.5f)
        {
            if (MoveTilesRight())
            {
                yield return Refresh(tiles);
                if (state == State.WaitingForInput) state = State.CheckingMatches;
            }
        }
        else if (swipeDistance.x < 0 && swipeDistance.y > -0.5f && swipeDistance.y < 0.5f)
        {
            if (MoveTilesLeft())
            {
                yield return Refresh(tiles);
                if (state == State.WaitingForInput) state = State.CheckingMatches;
            }
        }

        yield break;
    }

    IEnumerator OnStateGameOver()
    {
        // Raised once; the state then goes to None so the loop idles instead of raising it on
        // every pass.
        GameOvered();

        state = State.None;
        yield break;
    }

    IEnumerator OnStateCheckingMatches() {

        // A tile spawns after every move that changed the board, before the stuck test, so that
        // test sees the new tile.
        GenerateRandomTile();

        if (!CheckForMovesLeft()) {
            state = State.GameOver;
            yield break;
        }

        // Merge flags are cleared only here, after Refresh has used them for Succeed, so a tile
        // merges at most once per move.
        ReadyTilesForUpgrading(tiles);

        state = State.WaitingForInput;

        yield break;
    }
    #endregion

    // 以下をInspectorの連携で借りてきた
    public void OnResetButtonClicked() {
        Reset();
    }

    /// <summary>
    /// The parameter shadows the field, and callers pass the field itself, so the Remove below
    /// edits the live list.
    /// </summary>
    IEnumerator Refresh(List<Tile> tiles) {

        var removes = new List<Tile>();

        // Removed tiles were given their partner's cell, so they slide onto it before they vanish.
        foreach (var tile in tiles) {
            // ローカル位置をグリッド上の位置に移動させる
            var target = GridToWorldPoint(tile.Col, tile.Row);
            tile.transform.positionTo(0.5f, target); // GoKitのアニメーション動かすだけ

            if (tile.Removed) {
                //  removed （結合する相手のこと？） true なら removes配列に保存
                removes.Add(tile);
            }
        }

        // Matches the 0.5 second tween, so colliders sit on their cells before the raycasts in
        // GenerateRandomTile and CheckForMovesLeft run.
        yield return new WaitForSeconds(0.5f);

        foreach (var tile in removes) {
            // A Reset during the wait has already despawned it.
            if (!tiles.Remove(tile)) continue;
            //オブジェクトプール
            SimplePool.Despawn(tile.gameObject);
        }

        // 今回にアップグレード（結合）したタイルにはIndexとか渡して演出の処理を呼ぶ
        foreach (var tile in tiles) {
            if (tile.UpgradedThisTurn) {
                Succeed(tile, tile.Index, tile.HitIndex, tile.Power);
            }
        }
    }


    /// <summary>Random generate tile to empty place on Grid.</summary>
    private void GenerateRandomTile() {
        // With every cell occupied, the search below could never find an empty cell, so a full
        // grid is refused up front.
        if (tiles.Count >= Rows * Cols) throw new UnityException("Unable to create new tile - grid is already full");

        var generated = false;
        // Starts at a random cell and scans row by row, wrapping at the end, until the raycast
        // returns the noTile sentinel. From an occupied (3, 3), x becomes 4, so the scan moves to
        // (0, 4), y wraps to 0, and (0, 0) is tried next.
        var x = UnityEngine.Random.Range(0, Cols);
        var y = UnityEngine.Random.Range(0, Rows);
        while (!generated) {
            if (GetObjectAtGridPosition(x, y) != noTile) { //値が見つからなかったらのnoTile
                x++;
                if (x >= Cols) {
                    y++;
                    x = 0;
                }
                if (y >= Rows) {
                    y = 0;
                }
            } else {
                generated = true;
                //位置から計算したworldの位置
                var worldPoint = GridToWorldPoint(x, y);
                var tile = Spawn(tilePrefab, worldPoint, this.transform);
                tiles.Add(tile);
                // Initialize sets Power to 1, so every new tile shows numberSprites[1].
                var index = ++tileCounter;
                tile.Initialize(index, y, x);
                tile.SetNumber(tile.Power);
                Spawned(tile, index);
            }
        }
    }

    /// <summary>Check for possible movement / upgrade.</summary>
    private bool CheckForMovesLeft() {
        // Any empty cell means some slide is possible. On a full board each cell is compared with
        // its neighbour in the next column and the next row, and an equal Power there means a
        // merge is possible.
        if (tiles.Count != Rows * Cols) {
            return true;
        } else {
            for (int x = 0; x < Cols; x++) {
                for (int y = 0; y < Rows; y++) {
                    // Get Tile at grid position
                    Tile shape = GetObjectAtGridPosition(x, y);
                    // Get next column tile
                    Tile shapeRight = GetObjectAtGridPosition(x + 1, y);
                    // Get next row tile
                    Tile shapeUp = GetObjectAtGridPosition(x, y + 1);

                    // The edge tests skip comparisons past the last column or row, where the
                    // lookup has no tile to compare.
                    if ((x != Cols - 1 && shape.Power == shapeRight.Power) || (y != Rows - 1 && shape.Power == shapeUp.Power)) {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>Move and marge tiles to down.</summary>
    /// <returns>True when transform is changed.</returns>
    private bool MoveTilesDown() {
        var animate = false;

        // Rows are visited from the bottom edge inward, so tiles nearer the destination settle
        // first and later tiles stack against them.
        for (int row = Rows - 1; row >= 0; --row) {
            for (int col = 0; col < Cols; ++col) {
                // get tile search
                var tile = tiles.Find(i => i.Row == row && i.Col == col);
                if (tile == null) continue;

                // search at the destination and get Tile.
                Tile targetTile = null;
                // Finds the nearest tile toward the edge that is not removed, so a tile merged
                // away this pass is skipped and its partner counts instead. With powers 2, 2, 2
                // from the bottom up, the bottom pair merges into a 3, then the top 2 finds that
                // 3, cannot merge, and stops just above it.
                for (int next = row + 1; next < Rows; next++) {
                    targetTile = tiles.Find(i => !i.Removed && i.Row == next && i.Col == col);
                    if (targetTile != null) break;
                }
                if (targetTile != null && targetTile != tile) {
                    // The moving tile is the one removed; it takes the target's cell so that
                    // Refresh slides it there.
                    if (CanUpgrade(tile, targetTile)) {
                        UpgradeTile(tile, targetTile);

                        tile.Assign(targetTile.Row, col);
                        animate = true;
                    } else if (tile.Row != targetTile.Row - 1) {
                        tile.Assign(targetTile.Row - 1, col);
                        animate = true;
                    }
                } else if (tile.Row != Rows - 1) {
                    tile.Assign(Rows - 1, col);
                    animate = true;
                }
            }
        }
        return animate;
    }

    /// <summary>Move and marge tiles to up.</summary>
    /// <returns>True when transform is changed.</returns>
    private bool MoveTilesUp() {
        var animate = false;

        // Row 0 is already at the top edge, so the scan starts at row 1 and works downward; tiles
        // nearer the top settle first.
        for (int y = 1; y < Rows; ++y) {
            for (int x = 0; x < Cols; ++x) {
                var tile = tiles.Find(i => i.Row == y && i.Col == x);
                if (tile == null) continue;

                Tile targetTile = null;
                for (int i = y - 1; i >= 0; i--) {
                    targetTile = tiles.Find(v => !v.Removed && v.Row == i && v.Col == x);
                    if (targetTile != null) break;
                }

                if (targetTile != null && targetTile != tile) {
                    if (CanUpgrade(tile, targetTile)) {
                        UpgradeTile(tile, targetTile);

                        tile.Assign(targetTile.Row, x);
                        animate = true;
                    } else if (tile.Row != targetTile.Row + 1) {
                        tile.Assign(targetTile.Row + 1, x);
                        animate = true;
                    }
                } else if (tile.Row != 0) {
                    tile.Assign(0, x);
                    animate = true;
                }
            }
        }
        return animate;
    }

    /// <summary>Move and marge tiles to left.</summary>
    /// <returns>True when transform is changed.</returns>
    private bool MoveTilesLeft() {
        var animate = false;
        // Same scheme as MoveTilesUp along columns: column 0 is skipped and the nearest tile to
        // the left is the target.
        for (int x = 1; x < Cols; ++x) {
            for (int y = 0; y < Rows; ++y) {
                var tile = tiles.Find(i => i.Row == y && i.Col == x);
                if (tile == null) continue;

                Tile targetTile = null;
                for (int i = x - 1; i >= 0; i--) {
                    targetTile = tiles.Find(v => !v.Removed && v.Row == y && v.Col == i);
                    if (targetTile != null) break;
                }

                if (targetTile != null && targetTile != tile) {
                    if (CanUpgrade(tile, targetTile)) {
                        UpgradeTile(tile, targetTile);

                        tile.Assign(y, targetTile.Col);
                        animate = true;
                    } else if (tile.Col != targetTile.Col + 1) {
                        tile.Assign(y, targetTile.Col + 1);
                        animate = true;
                    }
                } else if (tile.Col != 0) {
                    tile.Assign(y, 0);
                    animate = true;
                }
            }
        }
        return animate;
    }

    /// <summary>Move and marge tiles to right.</summary>
    /// <returns><code>true</code> when transform is changed.</returns>
    private bool MoveTilesRight() {
        var animate = false;

        // Mirror of MoveTilesLeft, visiting columns from the right edge inward.
        for (var x = Cols - 1; x >= 0; --x) {
            for (int y = 0; y < Rows; ++y) {
                var tile = tiles.Find(i => i.Row == y && i.Col == x);
                if (tile == null) continue;

                Tile targetTile = null;
                for (var i = x + 1; i < Cols; i++) {
                    targetTile = tiles.Find(v => !v.Removed && v.Row == y && v.Col == i);
                    if (targetTile != null) break;
                }
                if (targetTile != null && targetTile != tile) {
                    if (CanUpgrade(tile, targetTile)) {
                        UpgradeTile(tile, targetTile);
                        tile.Assign(y, targetTile.Col);
                        animate = true;
                    } else if (tile.Col != targetTile.Col - 1) {
                        tile.Assign(y, targetTile.Col - 1);
                        animate = true;
                    }
                } else if (tile.Col != Cols - 1) {
                    tile.Assign(y, Cols - 1);
                    animate = true;
                }
            }
        }
        return animate;
    }


    /// <summary>Get object at x & y grid position.</summary>
    private Tile GetObjectAtGridPosition(int x, int y) {
        // ここrayを使って指定のxとyに位置する配置済みのにGameObjectを取ってくる感じ？(レイとは光線みたいなもので見つかったcolliderをノード(゙)かnoTileで返す)
        var hit = Physics2D.Raycast(GridToWorldPoint(x, y), Vector2.right, BorderSpacing);
        // A hit on a collider without a Tile component also counts as empty.
        if (hit) {
            var tile = hit.collider.gameObject.GetComponent<Tile>();
            if (tile != null) {
                return tile;
            }
        }
        return noTile;
    }

    /// <summary>Every tile can be upgraded after round</summary>
    private void ReadyTilesForUpgrading(List<Tile> tiles) {
        foreach (var tile in tiles) {
            tile.UpgradedThisTurn = false;
        }
    }

    /// <summary>Upgrade tile.</summary>
    /// <param name="destroyTile">Tile which will be destroyed.</param>
    /// <param name="upgradeTile">Tile which will be upgraded.</param>
    private void UpgradeTile(Tile destroyTile, Tile upgradeTile) {
        // HitIndex keeps the absorbed tile's Index for the Succeed event, and Power rises by one
        // level.
        destroyTile.Removed = true;
        upgradeTile.UpgradedThisTurn = true;
        upgradeTile.HitIndex = destroyTile.Index;
        upgradeTile.Power++; // 二進数でいう繰り上げ的な？
    }

    /// <summary>Decide if the upgrade can occur.</summary>
    /// <param name="thisTile">結合元（無くなる方）.</param>
    /// <param name="thatTile">結合先 (上位へ進化する方向).</param>
    private static bool CanUpgrade(Tile thisTile, Tile thatTile) {
        // thisTile is the mover. Both flags must be clear, so a tile produced by a merge cannot
        // merge again in the same move.
        return thisTile.Power != MaxValue &&
               thisTile.Power == thatTile.Power &&
               !thisTile.UpgradedThisTurn && !thatTile.UpgradedThisTurn;
    }

    private static Tile Spawn(GameObject prefab, Vector3 pos, Transform parent) {
        // Tiles come from SimplePool and go back through SimplePool.Despawn in Refresh and Reset.
        var tile = SimplePool.Spawn(prefab, pos, Quaternion.identity).GetComponent<Tile>();
        tile.transform.SetParent(parent);
        return tile;
    }

    private static Vector2 GridToWorldPoint(int x, int y ) {
        // Cells are 1.1 units apart with row 0 at the top: (0, 0) maps to (-1.65, 1.65) and (3, 3)
        // to (1.65, -1.65), which centres the board on the origin.
        return new Vector2(x + HorizontalSpacingOffset + BorderSpacing * x, -y + VerticalSpacingOffset - BorderSpacing * y);
    }

    private static Vector2 WorldToGridPoint(float x, float y) {
        // Inverse of GridToWorldPoint: an x of 1.65 gives (1.65 + 1.65) / 1.1 = 3.
        return new Vector2((x - HorizontalSpacingOffset) / (1 + BorderSpacing), (y - VerticalSpacingOffset) / -(1 + BorderSpacing));
    }
}
}
