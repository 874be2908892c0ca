using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts a fresh player (engine state, persistent data folder) against the server stand-in.</summary>
public abstract class GameTest : IDisposable
{
	protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

	protected GameTest()
	{
		Directory.CreateDirectory(DataPath);
		EngineHost.Reset(DataPath);
		Input.ResetState(); // a key pressed in an earlier test is not down again when the frame count comes round
		GameServer.Server.Start();
	}

	/// <summary>A tap on the screen.</summary>
	protected static void Tap()
	{
		Input.SetMouseButton(0, true);
		EngineHost.RunFrames(1);
		Input.SetMouseButton(0, false);
		EngineHost.RunFrames(1);
	}

	public virtual void Dispose()
	{
		EngineHost.Reset(DataPath);
		try { Directory.Delete(DataPath, true); } catch (IOException) { }
	}
}
