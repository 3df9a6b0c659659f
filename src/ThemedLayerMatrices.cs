/*
 * Loads one TrackLayerMatrix per theme and layer and looks up the matrix that applies to a theme
 * context. A coroutine resolves, for each context and each of the four layers, the theme in that
 * context that owns the layer's asset. It loads and builds that matrix once per (layer, theme) and
 * records every context that shares it. Lookups and validation then read the four per-layer
 * dictionaries, and those dictionaries are only created by LoadAllLayerMatrices, so it must run
 * first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ResourceMan;
using UnityEngine;

public class ThemedLayerMatrices : MonoBehaviour
{
    private DecorationLevel decorationlevel;
    /// <summary>
    /// One loaded matrix, the theme whose asset it was built from, and each distinct context that
    /// resolved to that theme.
    /// </summary>
    public class Entry
    {
        public string theme;
        public TrackLayerMatrix matrix;
        public List<Context> activeThemeContexts = new List<Context>();

        /// <summary>
        /// Validates the shared matrix separately against each context that uses it.
        /// </summary>
        public void ValidateForActiveThemeContexts()
        {
            for (int i = 0; i < activeThemeContexts.Count; i++)
            {
                matrix.ValidateForTheme(activeThemeContexts[i]);
            }
        }
    }
    /// <summary>
    /// Indexed by (int)MatrixLayer, then keyed by theme name; the length 4 must match the enum and
    /// the path array in LoadAllLayerMatrices.
    /// </summary>
    Dictionary<string, Entry>[] entriesByTheme = new Dictionary<string, Entry>[4];

    public TrackLayerMatrix GetMatrixWithContext(Context pThemeContext, MatrixLayer pLayer)
    {
        return GetLayerMatrix(pThemeContext, ref entriesByTheme[(int)pLayer]);
    }

    public List<TrackLayerMatrix> GetAllMatricesWithContext(Context pThemeContext)
    {
        List<TrackLayerMatrix> result = new List<TrackLayerMatrix>();
        for (int i = 0; i < entriesByTheme.Length; i++)
        {
            TrackLayerMatrix matrix = GetMatrixWithContext(pThemeContext, (MatrixLayer)i);
            if (matrix != null)
            {
                result.Add(matrix);
            }
        }
        return result;
    }

    /// <summary>
    /// True as soon as any one layer resolves, not only when all four do.
    /// </summary>
    public bool AreMatricesLoadedForContext(Context pThemeContext)
    {
        for (int i = 0; i < entriesByTheme.Length; i++)
        {
            TrackLayerMatrix matrix = GetMatrixWithContext(pThemeContext, (MatrixLayer)i);
            if (matrix != null)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Visits every loaded entry across all layers, so a matrix shared by several contexts is
    /// validated once per context.
    /// </summary>
    public void RunValidation()
    {
        for (int l = 0; l < entriesByTheme.Length; l++)
        {
            foreach (var m in entriesByTheme[l])
            {
                m.Value.ValidateForActiveThemeContexts();
            }
        }
    }



    bool TryGetLayerMatrixEntry(string pTheme, MatrixLayer pLayer, out Entry pMatrixEntry)
    {
        return entriesByTheme[(int)pLayer].TryGetValue(pTheme, out pMatrixEntry);
    }

    /// <summary>
    /// Walks the context from its last theme to its first, so later themes win. For example, with
    /// [base, snow] and entries for both, the snow matrix is returned.
    /// </summary>
    TrackLayerMatrix GetLayerMatrix(Context pThemeContext, ref Dictionary<string, Entry> pMatrices)
    {
        Entry matrixEntry;
        for (int i = pThemeContext.count - 1; i >= 0; i--)
        {
            if (pMatrices.TryGetValue(pThemeContext[i], out matrixEntry))
            {
                return matrixEntry.matrix;
            }
        }
        return null;
    }

    public List<TrackLayerMatrix> GetAllLayerMatrices()
    {
        List<TrackLayerMatrix> allMatrices = new List<TrackLayerMatrix>();
        for (int i = 0; i < entriesByTheme.Length; i++)
        {
            foreach (var m in entriesByTheme[i])
            {
                allMatrices.Add(m.Value.matrix);
            }
        }
        return allMatrices;
    }

    public List<Entry> GetAllEntries()
    {
        List<Entry> entries = new List<Entry>();
        for (int i = 0; i < entriesByTheme.Length; i++)
        {
            foreach (var m in entriesByTheme[i])
            {
                entries.Add(m.Value);
            }
        }
        return entries;
    }

    /// <summary>
    /// The values double as indexes into entriesByTheme and into the path order used when loading.
    /// </summary>
    public enum MatrixLayer
    {
        Laneitems = 0,
        Boost = 1,
        BaseMeshes = 2,
        Decorations = 3,
    };

    public IEnumerator LoadAllLayerMatrices(
        IList<Context> pAllThemes,
        Dictionary<string, TrackNodePool> pTrackPool,
        DecorationLevel pDecorationLevel,
        string pLaneItemPath, string pBoostLayerPath,
        string pBaseMeshPath, string pDecorationPath,
        YieldTimer pTimer,
        Action<float> pOnProgress = null)
    {
        // Replaces all dictionaries, so a reload drops earlier entries from lookups.
        entriesByTheme = new Dictionary<string, Entry>[4];
        for (int i = 0; i < entriesByTheme.Length; i++)
        {
            entriesByTheme[i] = new Dictionary<string, Entry>();
        }

        this.decorationlevel = pDecorationLevel;
        string[] matrixPaths = new string[]
        {
            pLaneItemPath,
            pBoostLayerPath,
            pBaseMeshPath,
            pDecorationPath
        };
        // For example, 3 contexts and 4 layers give 12 jobs.
        var totalJobs = pAllThemes.Count * matrixPaths.Length;
        for (int l = 0; l < matrixPaths.Length; l++)
        {
            var matrixPath = matrixPaths[l];
            MatrixLayer layer = (MatrixLayer)l;
            for (int i = 0; i < pAllThemes.Count; i++)
            {
                var themeContext = pAllThemes[i];
                // Null when no theme in the context has the file; that job is logged and skipped,
                // with no progress report and no yield check.
                string theme = FindThemeForAssetPath(pAllThemes[i], matrixPath);
                if (theme == null)
                {
                    Debug.LogError(string.Format("TrackBuilder could not load TrackLayerMatrixData at path: {0} with ThemeContext: {1}\n", matrixPath, pAllThemes[i]), gameObject);
                }
                else
                {
                    Entry matrixEntry;
                    // Contexts that resolve to the same theme for a layer reuse one matrix instead
                    // of loading it again.
                    if (!TryGetLayerMatrixEntry(theme, layer, out matrixEntry))
                    {
                        TrackLayerMatrixData matrixData = ResMan.Instance.LoadObjectWithTheme<TrackLayerMatrixData>(theme, matrixPath);
                        matrixData.RunValidation();

                        TrackLayerMatrix matrixInstance = new GameObject(ResMan.PrettyAssetName(matrixPath)).AddComponent<TrackLayerMatrix>();
                        matrixInstance.SetData(themeContext, pAllThemes, matrixData, pTrackPool, pDecorationLevel);
                        // Groups matrix objects under a child transform named after the theme.
                        matrixInstance.transform.parent = Transform_FindOrCreateChildTransform.FindOrCreateChildTransform(transform, theme);

                        matrixEntry = new Entry() { theme = theme, matrix = matrixInstance };
                        entriesByTheme[(int)layer].Add(theme, matrixEntry);
                    }
                    if (!matrixEntry.activeThemeContexts.Contains(themeContext))
                    {
                        matrixEntry.activeThemeContexts.Add(themeContext);
                    }

                    // Layer-major numbering: layer 1, context 2 of 3 gives job 5, reported as 5/12
                    // ≈ 0.42.
                    int job = i + l * pAllThemes.Count;
                    if (pOnProgress != null)
                    {
                        pOnProgress(job / (float)totalJobs);
                    }
                    // Spreads loading over frames; the timer is told when the coroutine resumes
                    // after the pause.
                    if (pTimer.ShouldYield())
                    {
                        yield return new WaitForSeconds(0f);
                        pTimer.ResumedFromYield();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses the same last-to-first precedence as GetLayerMatrix, so loading and lookup agree on
    /// which theme owns a path.
    /// </summary>
    private string FindThemeForAssetPath(Context pThemeContext, string pPath)
    {
        for (int i = pThemeContext.count - 1; i >= 0; i--)
        {
            if (ResMan.Instance.HasFile(pThemeContext[i], pPath))
            {
                return pThemeContext[i];
            }
        }
        return null;
    }
}
