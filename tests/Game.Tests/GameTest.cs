// Base of the tests: each test starts the program as the host does (a fresh save folder, a seeded
// Random, the scene built by Host.Scene) and drives it through Host.Commands, as a player's commands do.
// The game keeps global singletons, so tests run one at a time.
using System;
using System.IO;
using Host;
using Script.Global;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public abstract class GameTest : IDisposable
    {
        protected readonly string SaveDir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

        protected GameTest()
        {
            if (Scene.Root != null) Scene.Destroy(Scene.Root); // closes the last test's panels before the reset
            ES3.SaveFolder = SaveDir;
            UnityEngine.Random.InitState(1234);
            var data = GlobalData.Instance;
            (data.GlobalSave, data.StopTime, data.BeforeTimeStatus, data.BattleListIsOpen, data.CurEquipChooseRole, data.CurLearnRole, data.MonthTime)
                = (null, false, false, false, null, null, 1.5f);
            Scene.Build();
        }

        protected static GlobalData Data => GlobalData.Instance;

        protected static string Run(string line) => Commands.Run(line);

        // The new-game screen as a player fills it: the sect name, the mode toggle (T1 休闲, T2 普通), BeginGame.
        protected static string StartGame(string mode = "T2", string name = "青云门")
        {
            Run("type NewGame/textFieldName " + name);
            Run("toggle NewGame/toggleGroup/" + mode);
            return Run("call NewGame BeginGame");
        }

        public void Dispose()
        {
            if (Directory.Exists(SaveDir)) Directory.Delete(SaveDir, true);
        }
    }
}
