/*
 * Builds a decorative art layer over an already loaded level. Create spawns the object, and
 * Assemble runs at once. Assemble slices sprites from a 2×2 atlas, generates a radial glow sprite,
 * lays out a tiled distant background, hides or recolours level renderers and draws new sprites on
 * blocks, the candle, wax pickups and altars. It also lays wavy lines across hazard zones and
 * spawns ember motes. LateUpdate then scrolls the background with parallax, wraps the embers
 * around the camera and pulses glow alpha. Textures and sprites made at runtime are collected in
 * owned and destroyed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class CandleWorldArt : MonoBehaviour
{
    /// <summary>
    /// Static, so it is shared by every instance and reassigned by each Assemble. Draw and the
    /// hazard line renderers both use it.
    /// </summary>
    private static Material material;
    private readonly List<Transform> motes = new();
    private readonly List<SpriteRenderer> glows = new();
    /// <summary>
    /// Runtime-created sprites and the halo texture. They are not components of any GameObject, so
    /// destroying this object does not remove them.
    /// </summary>
    private readonly List<UnityEngine.Object> owned = new();
    private Transform[] backgrounds;
    private Camera cam;
    private CandleFlame player;
    private Sprite glow;
    /// <summary>
    /// World width of one background tile. Assemble sets it, and LateUpdate steps the tiles by it.
    /// </summary>
    private float tileWidth;

    /// <summary>
    /// Assemble runs inside this call, so the level, pickups, altars and hazard zones must already
    /// exist. The flame needs a Collider2D because its bounds size the candle sprite.
    /// </summary>
    public static void Create(CandleFlame flame)
    {
        CandleWorldArt art = new GameObject("CandleWorldArt").AddComponent<CandleWorldArt>();
        art.player = flame;
        art.Assemble();
    }

    /// <summary>
    /// Scale is size divided by the sprite's world bounds, so the sprite fills size in world units.
    /// For example, a 1.28-unit-wide sprite drawn 2.5 wide gets an x scale of about 1.95. Local
    /// transform is kept on parenting, and world position is set afterwards.
    /// </summary>
    private SpriteRenderer Draw(string name, Sprite sprite, Vector2 position, Vector2 size, int order, Color color, Transform parent = null)
    {
        GameObject go = new(name);
        go.transform.SetParent(parent != null ? parent : transform, false);
        go.transform.position = position;
        SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
        sr.sprite = sprite; sr.sharedMaterial = material; sr.color = color; sr.sortingOrder = order;
        go.transform.localScale = new Vector3(size.x / sprite.bounds.size.x, size.y / sprite.bounds.size.y, 1f);
        return sr;
    }

    /// <summary>
    /// Cell size is half the atlas in each direction, and row 0 is the bottom row because GetPixels
    /// counts from the bottom-left. The cell is scanned for pixels with alpha above 0.08, and the
    /// sprite is cropped to their bounding box with a centre pivot. For a 1024×1024 atlas, column 1
    /// row 0 scans the 512×512 block starting at (512, 0).
    /// </summary>
    private Sprite Slice(Texture2D atlas, int column, int row)
    {
        int cell = atlas.width / 2, rowHeight = atlas.height / 2;
        int x0 = column * cell, y0 = row * rowHeight;
        Color[] pixels = atlas.GetPixels(x0, y0, cell, rowHeight);
        int minX = cell, maxX = 0, minY = rowHeight, maxY = 0;
        for (int y = 0; y < rowHeight; y++)
            for (int x = 0; x < cell; x++)
                if (pixels[y * cell + x].a > 0.08f)
                {
                    minX = Mathf.Min(minX, x); maxX = Mathf.Max(maxX, x);
                    minY = Mathf.Min(minY, y); maxY = Mathf.Max(maxY, y);
                }
        Sprite sprite = Sprite.Create(atlas, new Rect(x0 + minX, y0 + minY, maxX - minX + 1, maxY - minY + 1), new Vector2(.5f, .5f), 100f);
        owned.Add(sprite); return sprite;
    }

    private void Assemble()
    {
        // Pushes pending transform changes into physics so the collider bounds read below match
        // current positions.
        Physics2D.SyncTransforms();
        material = Resources.Load<Material>("CandleArt/Unlit");
        cam = Camera.main;
        Texture2D objects = Resources.Load<Texture2D>("CandleArt/Objects");
        // Leaving early builds nothing. backgrounds stays null, so LateUpdate does nothing either.
        if (objects == null || cam == null) return;
        Sprite candle = Slice(objects, 0, 1), wax = Slice(objects, 1, 1), carvedStone = Slice(objects, 0, 0), sanctuary = Slice(objects, 1, 0);
        Texture2D halo = new(64, 64, TextureFormat.RGBA32, false);
        Color[] haloPixels = new Color[4096];
        for (int y = 0; y < 64; y++) for (int x = 0; x < 64; x++)
        {
            // Alpha is (1 − d)² × 0.65, with d the distance from centre over 32. That gives 0.65
            // at the centre, about 0.16 halfway out and 0 at or beyond the edge.
            float d = Vector2.Distance(new Vector2(x, y), new Vector2(31.5f, 31.5f)) / 32f;
            haloPixels[y * 64 + x] = new Color(1, 1, 1, Mathf.Pow(Mathf.Max(0, 1 - d), 2) * .65f);
        }
        // At 64 pixels per unit the glow sprite is one unit across, so Draw's size equals its
        // world diameter.
        halo.SetPixels(haloPixels); halo.Apply(); glow = Sprite.Create(halo, new Rect(0, 0, 64, 64), new Vector2(.5f, .5f), 64f);
        owned.Add(halo); owned.Add(glow);
        // Дальний фон — ЦЕЛЫЙ арт-скриншот арены (без ручной сборки полигонов), уехал вглубь.
        Texture2D arena = Resources.Load<Texture2D>("CandleArt/LevelCrypt");
        Sprite arenaSprite = Sprite.Create(arena, new Rect(0, 0, arena.width, arena.height), new Vector2(.5f, .5f), 100f);
        owned.Add(arenaSprite);
        // The background is 2.45 orthographic sizes tall, taller than the 2-size view, and keeps
        // the image aspect. For example, size 5 with a 1920×1080 image gives 12.25 by about 21.8.
        tileWidth = cam.orthographicSize * 2.45f * arena.width / arena.height;
        backgrounds = new Transform[3];
        // Three tiles at sorting order -100 let one tile left and one right of the current tile
        // cover the view while it scrolls.
        for (int i = 0; i < 3; i++) backgrounds[i] = Draw("DistantCrypt", arenaSprite, Vector2.zero, new Vector2(tileWidth, cam.orthographicSize * 2.45f), -100, new Color(.65f,.75f,.76f)).transform;
        // Only the first level root found by these names is restyled. With none found, the block
        // pass is skipped.
        GameObject level = GameObject.Find("Level_01") ?? GameObject.Find("Level_02") ?? GameObject.Find("Level_03");
        if (level != null) foreach (SpriteRenderer block in level.GetComponentsInChildren<SpriteRenderer>())
            {
                // Pillars and landing edges are hidden. Renderers without a solid box collider
                // stay as they are, and walls are only darkened.
                if (block.name.Contains("BackgroundPillar") || block.name.Contains("LandingEdge")) { block.enabled = false; continue; }
                BoxCollider2D c = block.GetComponent<BoxCollider2D>(); if (c == null || c.isTrigger) continue;
                if (block.name.Contains("Wall")) { block.color = new Color(.08f,.12f,.12f); continue; }
                Bounds b = c.bounds; block.enabled = false;
                // Полоса резного камня по верхней кромке блока: ширина делится на равные ячейки
                // с небольшим оверлапом, высота полосы ограничена.
                int cols = Mathf.Max(1, Mathf.CeilToInt(b.size.x / 3.5f));
                float cw = b.size.x / cols;
                for (int col = 0; col < cols; col++)
                    {
                        // The strip is 0.65–1.4 tall and top-aligned to the block, so a 0.3-tall
                        // block gets a 0.65 strip hanging below its collider.
                        float rh = Mathf.Clamp(b.size.y, .65f, 1.4f);
                        SpriteRenderer ground = Draw("CarvedStone", carvedStone,
                            new Vector2(b.min.x + cw * (col + .5f), b.max.y - rh / 2f),
                            new Vector2(cw + .015f, rh), 1, new Color(.78f,.85f,.81f));
                        // Платформы-ловушки двигаются — их «камень» надо ехать с ними вместе.
                        if (block.TryGetComponent<TrialPlatform>(out _)) ground.transform.SetParent(block.transform, true);
                    }
            }
        foreach (SpriteRenderer r in player.GetComponentsInChildren<SpriteRenderer>()) r.enabled = false;
        Bounds pb = player.GetComponent<Collider2D>().bounds;
        // The candle is 1.2 collider-heights tall and 0.47 wide, centred at 60% of the collider
        // height. It is parented so it moves with the player.
        Draw("IvoryCandle", candle, new Vector2(pb.center.x, pb.min.y + pb.size.y*.6f), new Vector2(pb.size.y*.47f, pb.size.y*1.2f), 10, Color.white).transform.SetParent(player.transform, true);
        SpriteRenderer flameGlow = Draw("LivingFlameGlow", glow, new Vector2(pb.center.x, pb.max.y), Vector2.one * 3f, 8, new Color(1, .62f, .2f, .7f));
        flameGlow.transform.SetParent(player.transform, true);
        glows.Add(flameGlow);
        foreach (WaxPickup item in UnityEngine.Object.FindObjectsByType<WaxPickup>(FindObjectsSortMode.None))
        {
            foreach (SpriteRenderer r in item.GetComponentsInChildren<SpriteRenderer>()) r.enabled = false;
            Draw("AmberWax", wax, item.transform.position, new Vector2(.52f,.9f), 9, Color.white).transform.SetParent(item.transform, true);
            // Parented to the pickup, so this aura is destroyed along with it. LateUpdate
            // therefore skips null entries.
            SpriteRenderer aura = Draw("WaxAura", glow, item.transform.position, Vector2.one*2.4f, 7, new Color(1,.65f,.18f,.7f)); aura.transform.SetParent(item.transform, true); glows.Add(aura);
        }
        foreach (ExitAltar a in UnityEngine.Object.FindObjectsByType<ExitAltar>(FindObjectsSortMode.None))
        {
            foreach (SpriteRenderer r in a.GetComponentsInChildren<SpriteRenderer>()) r.enabled = false;
            Bounds b = a.GetComponent<Collider2D>().bounds;
            Draw("SanctuaryAltar", sanctuary, b.center, new Vector2(2.5f,2.5f), 6, Color.white).transform.SetParent(a.transform, true);
            // Not parented, so the altar glow stays at the altar's starting centre.
            glows.Add(Draw("SanctuaryGlow", glow, b.center, Vector2.one*5f, 5, new Color(1,.65f,.2f,.8f)));
        }
        foreach (HazardZone zone in UnityEngine.Object.FindObjectsByType<HazardZone>(FindObjectsSortMode.None))
        {
            bool wind = zone.name.Contains("Wind");
            Bounds b = zone.GetComponent<Collider2D>().bounds;
            // Hazard sprites are only tinted, not hidden: faint cyan for wind, purple otherwise.
            foreach (SpriteRenderer r in zone.GetComponentsInChildren<SpriteRenderer>()) r.color = wind ? new Color(.4f,.8f,.88f,.12f) : new Color(.27f,.12f,.4f,.35f);
            // Seven lanes are centred at (lane + 0.5) / 7 of the zone height. Each has 16 points
            // spread across the width with a 0.12 sine wobble phased by lane. They are built once
            // and never updated.
            for (int lane = 0; lane < 7; lane++)
            {
                GameObject ribbon = new(wind ? "WindRibbon" : "ShadowWisp"); ribbon.transform.SetParent(transform, false);
                LineRenderer line = ribbon.AddComponent<LineRenderer>(); line.sharedMaterial = material; line.useWorldSpace = true;
                line.positionCount = 16; line.sortingOrder = 4; line.widthMultiplier = wind ? .025f : .055f;
                line.startColor = line.endColor = wind ? new Color(.56f,.84f,.85f,.5f) : new Color(.6f,.3f,.7f,.4f);
                for (int i = 0; i < 16; i++)
                {
                    float x = b.min.x + b.size.x * i / 15;
                    line.SetPosition(i, new Vector3(x, b.min.y + b.size.y * (lane + .5f) / 7 + Mathf.Sin(i * .6f + lane) * .12f, 0));
                }
            }
        }
        // The fixed seed gives the same ember sizes every run, each between 0.025 and 0.085 units.
        System.Random random = new(42);
        for (int i = 0; i < 35; i++)
        {
            SpriteRenderer dot = Draw("Ember", glow, Vector2.zero, Vector2.one * (.025f+(float)random.NextDouble()*.06f), 15, new Color(1,.7f,.3f,.65f)); motes.Add(dot.transform);
        }
    }

    private void LateUpdate()
    {
        if (cam == null || backgrounds == null) return;
        // Tiles sit at multiples of tileWidth shifted by 12% of camera x, so the pattern drifts
        // slowly. For example, with width 20 and x 50, parallax is 6 and floor(44 / 20) is 2, so
        // start is 46 and tiles sit at 26, 46 and 66, covering x 50.
        float x = cam.transform.position.x, parallax = x * .12f, start = Mathf.Floor((x-parallax) / tileWidth) * tileWidth + parallax;
        for (int i = 0; i < 3; i++) backgrounds[i].position = new Vector3(start + (i-1)*tileWidth, cam.transform.position.y + .9f, 10);
        float time = CandlePresentation.ReducedMotion ? 0 : Time.time;
        // Repeat keeps each ember within ±11 units of the camera in x and ±6 in y. Rising speed
        // varies with i % 4. With reduced motion, time is 0 and embers hold their seeded spread.
        for (int i = 0; i < motes.Count; i++) motes[i].position = new Vector3(x + Mathf.Repeat(i*3.17f+time*.13f,22)-11, cam.transform.position.y + Mathf.Repeat(i*1.71f+time*(.13f+(i%4)*.03f),12)-6, 0);
        foreach (SpriteRenderer r in glows)
        {
            if (r == null) continue;
            // Alpha is overwritten to 0.55 ± 0.12, phased by world x so glows don't pulse in sync.
            // With reduced motion it holds steady at 0.55.
            Color c = r.color; c.a = .55f + (CandlePresentation.ReducedMotion ? 0 : Mathf.Sin(time*3+r.transform.position.x)*.12f); r.color = c;
        }
    }

    private void OnDestroy()
    {
        foreach (UnityEngine.Object item in owned) if (item != null) Destroy(item);
    }
}
