/*
 * Scene singleton type that adds no members of its own beyond its SolvaraMonoSingleton base.
 */
using UnityEngine;

public class CoreGameManagerEditorStageLoader : SolvaraMonoSingleton<CoreGameManagerEditorStageLoader>
{
}
