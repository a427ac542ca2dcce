/*
 * Builds an obstacle road out of frozen container props: a grid of RoadColumnCount columns by
 * RoadRowCount rows stepped along roadWay, stacked border walls on each side, optional barriers
 * over the middle column, and either a one-row or a narrowing pyramid finish. SpawnRoad runs the
 * build and sets roadWidth, the model list and roadLimits, which the width helpers and finish data
 * depend on. Layout values are read from the live Settings on each access, and every prop is
 * recorded in spawnedProps so DeleteRoad can remove it.
 */
using System.Collections.Generic;
using GTA.Native;
using GTA.Math;
using GTA;
using GardaTec.Data;
using System.Linq;
using GardaTec.Tools;
using System;

namespace GardaTec.Services
{
	public class ContainerSpawner
	{
		public const float BORDER_ANGLE = 25;
		public const float ROAD_ANGLE = 20;
		/// <summary>
		/// Rows advance by 98.2% of a container's length, so consecutive containers overlap
		/// slightly and leave no gaps.
		/// </summary>
		public const float CONTAINER_LENGTH_CUTTER = 0.982f;
		public float roadWidth;
		public Vector3 finishPosition;

		public readonly Vector3 roadWay;
		public readonly Vector3 roadWayNormalized;
		public Vector3 finishStartPosition;

		private static readonly Vector3 WATER_LOCATION = new Vector3(-1890f, -8000f, 240f);
		private static readonly Vector3 CITY_LOCATION = new Vector3(-406, -511, 200);

		private static readonly List<Vector3> Locations = new List<Vector3> {
			WATER_LOCATION,
			CITY_LOCATION,
		};

		private Settings Settings => ServiceProvider.inst.settingsService.Settings;

		/// <summary>
		/// Both counts are clamped to at least 1, so a zero or negative setting still builds one
		/// row or column.
		/// </summary>
		public int RoadRowCount => System.Math.Max(Settings.RoadLength, 1);
		public int RoadColumnCount => System.Math.Max(Settings.RoadWidth, 1);
		public int MiddleColumnIndex => (RoadColumnCount - 1) / 2;
		/// <summary>
		/// A SpawnLocation past the last index falls back to the last location; for example, 5
		/// picks CITY_LOCATION.
		/// </summary>
		public Vector3 StartPosition => Locations[System.Math.Min(Settings.SpawnLocation, Locations.Count - 1)];
		/// <summary>
		/// Filled only by SpawnFinishRoadBlock. The key is the Y of a finish block's centre, and
		/// the value is the X of the first block with that key and the X of the latest one plus
		/// half its width.
		/// </summary>
		public Dictionary<float, float[]> roadLimits = new Dictionary<float, float[]>();
		private readonly List<string> containerModelNames = new List<string>();
		private const string VALID_CONTAINER_TYPE_1 = "prop_container_01mb";
		private const string VALID_CONTAINER_TYPE_2 = "prop_container_ld2";

		private readonly string borderModelName = "prop_container_01mb";

		public readonly List<Prop> spawnedProps = new List<Prop>();
		public readonly List<Prop> spawnedWalls = new List<Prop>();

		public ContainerSpawner()
		{
			roadWay = Quaternion.Euler(0, ROAD_ANGLE, 0) * Vector3.WorldNorth;
			roadWayNormalized = roadWay.Normalized;
		}

		/// <summary>
		/// roadWidth is one container width times the column count, so this is half a container
		/// width: width 2.5 with 4 columns gives roadWidth 10 and 1.25.
		/// </summary>
		public float GetHalfWidthContainer() => roadWidth / RoadColumnCount / 2;

		public float GetContainerWidth() => roadWidth / RoadColumnCount;

		/// <summary>
		/// Gives the midpoint between the first and last column origins: with the numbers above,
		/// 10/2 − 1.25 = 3.75, halfway between X offsets 0 and 7.5.
		/// </summary>
		public Vector3 GetMiddleOfRoad() => StartPosition + new Vector3(roadWidth / 2 - GetHalfWidthContainer(), 0f, 0f);

		private string GetRandomContainer()
		{
			var randomModelIndex = MathHelper.rnd.Next(containerModelNames.Count);
			return containerModelNames[randomModelIndex];
		}

		/// <summary>
		/// Cycles through the loaded models: with two models, even indexes give the first and odd
		/// indexes the second.
		/// </summary>
		private string GetNextContainer(int index) => containerModelNames[index % containerModelNames.Count];

		private bool IsFinishDifficult() => Settings.FinishType == 0;

		public void SpawnRoad()
		{
			containerModelNames.Clear();
			roadLimits.Clear();

			// RoadTexture 2 and 3 restrict the road to one model; any other value, including the
			// chess texture 0, loads both.
			if(Settings.RoadTexture == 2)
			{
				containerModelNames.Add(VALID_CONTAINER_TYPE_1);
			}
			else if(Settings.RoadTexture == 3)
			{
				containerModelNames.Add(VALID_CONTAINER_TYPE_2);
			}
			else
			{
				containerModelNames.Add(VALID_CONTAINER_TYPE_1);
				containerModelNames.Add(VALID_CONTAINER_TYPE_2);
			}
			
			CreateModel(containerModelNames[0], out var dimMin, out var containerSize);

			var containers = RoadColumnCount;
			roadWidth = (containerSize.X - dimMin.X) * containers;
			for (int i = 0; i < containers; i++) SpawnRoadColumn(i);

			SpawnBarrier(GetMiddleOfRoad());
			SpawnBorders();

			if (IsFinishDifficult())
				SpawnDifficultFinish();
			else
				SpawnEasyFinish();
		}


		private void SpawnBarrier(Vector3 pos)
		{
			var model = CreateModel(GetRandomContainer());
			var spawnPosition = pos + new Vector3(0, 10, 4);
			CreateProp(model, spawnPosition);
		}

		private void SpawnBarrier(Vector3 pos, Model model)
		{
			var spawnPosition = pos + new Vector3(0, 10, 3.5f);
			CreateProp(model, spawnPosition);
		}

		private void SpawnBorders()
		{
			// The border uses the box's X extent as its length and Z as its thickness. The left
			// side starts 0.9 lengths left of the road start, and the right side starts 0.1
			// lengths inside the road's right edge.
			var barrierModel = CreateModel(borderModelName, out var dimMin, out var dimMax);

			var barrierLength = dimMax.X - dimMin.X;
			var barrierHalfWidth = (dimMax.Z - dimMin.Z) * 0.5f;

			var startPosition = StartPosition;

			var startLeftBorderSide = new Vector3(startPosition.X - barrierLength * 0.9f, startPosition.Y, startPosition.Z + barrierHalfWidth);
			var startRightBorderSide = new Vector3(startPosition.X + roadWidth - barrierLength * 0.1f, startPosition.Y, startPosition.Z + barrierHalfWidth);

			SpawnBorderSide(barrierModel, startLeftBorderSide, ROAD_ANGLE, -BORDER_ANGLE, 180);
			SpawnBorderSide(barrierModel, startRightBorderSide, ROAD_ANGLE, BORDER_ANGLE, 0);
		}

		private void SpawnBorderSide(Model model, Vector3 startPosition, float wayRotY_InGrad, float borderRotAroundY_InGrad, float borderRotAroundZ_InGrad)
		{
			model.GetDimensions(out var dimMin, out var dimMax);

			var modH = (dimMax.Y - dimMin.Y) / 2;
			var barrierLength = dimMax.Z - dimMin.Z;
			var model3HalfWidth = barrierLength / 2;

			var position = new Vector3(startPosition.X, startPosition.Y + modH, startPosition.Z + model3HalfWidth * 2);

			var containers = RoadRowCount;

			var roadProgressMove = (dimMax.Y - dimMin.Y) * CONTAINER_LENGTH_CUTTER;

			for (int i = 0; i < containers; i++)
			{
				// Segments start 0.59 of a step behind the road start, so each wall begins before
				// the first container: with a step of 12, segment 0 sits at −7.08 along roadWay.
				var posStep = roadWayNormalized * ((i - 0.59f) * roadProgressMove);
				var currentPosition = position + posStep;

				var direction = Quaternion.Euler(borderRotAroundZ_InGrad, wayRotY_InGrad, borderRotAroundY_InGrad, EulerRotationOrder.ZYX);
				var prop = CreateProp(model, currentPosition, direction);

				// Two more copies are created at the origin and then attached at one and two Z
				// extents along the base prop's local Z, so each row's wall is three pieces that
				// follow the base's rotation.
				var barrier2 = CreateProp(model, Vector3.Zero);
				var barrier3 = CreateProp(model, Vector3.Zero);

				barrier2.AttachTo(prop, new Vector3(0, 0, barrierLength), Vector3.Zero);
				barrier3.AttachTo(prop, new Vector3(0, 0, barrierLength * 2), Vector3.Zero);

				spawnedWalls.Add(prop);
				spawnedWalls.Add(barrier2);
				spawnedWalls.Add(barrier3);
			}
		}

		public void TestSpawn(string modelName)
		{
			ServiceProvider.inst.logger.LogInfo("TestSpawn " + modelName);

			var char1 = Game.Player.Character;
			var model1 = CreateModel(modelName);
			var position1 = char1.Position + char1.ForwardVector * 5;
			CreateProp(model1, position1, Quaternion.Euler(0f, 0, 0));
		}

		public void TestSpawn(int hash)
		{
			var char1 = Game.Player.Character;
			var model1 = new Model(hash);
			model1.Request(1000);
			var position1 = char1.Position + char1.ForwardVector * 5;
			CreateProp(model1, position1, Quaternion.Euler(0f, 0, 0));
		}

		private bool IsChessTexture() => Settings.RoadTexture == 0;

		private string GetNextRoadContainer_BasedOnSettigns(int rowIndex, int columnIndex)
		{
			// Non-chess textures pick by row only, giving bands across the road. Chess adds the
			// column, so with two models neighbouring cells alternate: (0,0) gets the first model,
			// (0,1) the second and (1,1) the first.
			if (!IsChessTexture()) return GetNextContainer(rowIndex);

			var rowBasedIndex = rowIndex + columnIndex;
			return GetNextContainer(rowBasedIndex);
		}

		private void SpawnRoadColumn(int columnIndex)
		{
			var isBarierEnable = Settings.IsExtraBarriersEnabled;
			var barrierInterval = System.Math.Max(Settings.BarrierInterval, 1);
			var middleColumnIndex = MiddleColumnIndex;

			var containers = RoadRowCount;

			var startPosition = StartPosition;

			for (int rowIndex = 0; rowIndex < containers; rowIndex++)
			{
				var model = GetNextRoadContainer_BasedOnSettigns(rowIndex, columnIndex);

				Model newModel = CreateModel(model, out var dimMin, out var dimMax);

				var roadProgressMove = (dimMax.Y - dimMin.Y) * CONTAINER_LENGTH_CUTTER;
				var sideMove = dimMax.X - dimMin.X;

				var containerOffset = startPosition + rowIndex * roadWayNormalized * roadProgressMove;
				containerOffset.X += columnIndex * sideMove;
				containerOffset.Z += rowIndex * 0.001f; //this prevent container colision

				CreateProp(newModel, containerOffset, Quaternion.Euler(0, ROAD_ANGLE, 0, EulerRotationOrder.ZYX));

				// extra barriers
				if (columnIndex == middleColumnIndex & isBarierEnable)
				{
					// Middle-column barriers skip row 0 and then repeat every barrierInterval
					// rows: interval 3 gives rows 3, 6 and 9.
					if (rowIndex != 0 && rowIndex % barrierInterval == 0)
					{
						// With an even column count the middle index is left of centre, so the
						// barrier is pushed half a width right to sit between the two centre
						// columns.
						var maybeOffset = RoadColumnCount % 2 == 0 ? sideMove / 2 : 0;
						var roadOffset = new Vector3(maybeOffset, 0f, 0f);
						SpawnBarrier(containerOffset + roadOffset, newModel);
					}
				}

				// Overwritten every row, so after the build it holds the last row of the last
				// column plus half a step in Y.
				finishStartPosition = containerOffset + new Vector3(0f, roadProgressMove / 2, 0f);
			}
		}

		private Vector3 SpawnFinishRoadBlock(int i, int j, Vector3 startPosition, int roadRowCount)
		{
			var model = GetNextRoadContainer_BasedOnSettigns(i, j);

			Model newModel = CreateModel(model, out var dimMin, out var dimMax);

			var roadProgressMove = (dimMax.Y - dimMin.Y) * CONTAINER_LENGTH_CUTTER;
			var sideMove = dimMax.X - dimMin.X;

			var containerOffset = startPosition + (roadRowCount + i) * roadWayNormalized * roadProgressMove;
			containerOffset.X += j * sideMove;
			containerOffset.Z += i * 0.001f;

			CreateProp(newModel, containerOffset, Quaternion.Euler(0, ROAD_ANGLE, 0, EulerRotationOrder.ZYX));

			var middleCoord = containerOffset.Y + roadProgressMove / 2;
			// Columns arrive in ascending order, so the first entry keeps the leftmost X and later
			// entries only move the right limit.
			if (roadLimits.ContainsKey(middleCoord))
				roadLimits[middleCoord] = new[] { roadLimits[middleCoord][0], containerOffset.X + (sideMove / 2) };
			else
				roadLimits.Add(middleCoord, new[] { containerOffset.X, containerOffset.X + (sideMove / 2) });

			return containerOffset;
		}

		private void SpawnEasyFinish()
		{
			int containers = RoadColumnCount;

			int roadRowCount = RoadRowCount;

			var middle = MiddleColumnIndex;

			var startPosition = StartPosition;
			for (int j = 0; j < containers; j++)
			{
				if (j == middle)
				{
					finishPosition = SpawnFinishRoadBlock(0, j, startPosition, roadRowCount);
					continue;
				}

				SpawnFinishRoadBlock(0, j, startPosition, roadRowCount);
			}
		}

		private void SpawnDifficultFinish()
		{
			int containers = RoadColumnCount;

			int roadRowCount = RoadRowCount;

			var middle = MiddleColumnIndex;

			// Layer i spans columns i to containers−i−1, narrowing by one on each side. With 7
			// columns (middle 3), the layers hold 7, 5 and 3 blocks, and the check below stops
			// after the 3-block layer, leaving finishPosition at that layer's middle block.
			var rowCount = middle + 1;

			var startPosition = StartPosition;
			for (int i = 0; i < rowCount; i++)
			{
				for (int j = i; j < containers - i; j++)
				{
					if (j == middle)
					{
						finishPosition = SpawnFinishRoadBlock(i, j, startPosition, roadRowCount);
						continue;
					}

					SpawnFinishRoadBlock(i, j, startPosition, roadRowCount);
				}

				if (containers - i * 2 <= 3) break; //если в последнем слое меньше 4 элементов заканчиваем
			}
		}

		private Model CreateModel(string modelName)
		{
			var barrierModel = new Model(modelName);
			var result = barrierModel.Request(1000);
			if (!result)
			{
				ServiceProvider.inst.logger.LogInfo("error, can't load model");
			}
			return barrierModel;
		}

		private Model CreateModel(string modelName, out Vector3 dimMin, out Vector3 dimMax)
		{
			var model = CreateModel(modelName);
			model.GetDimensions(out dimMin, out dimMax);
			return model;
		}

		private Prop CreateProp(Model model, Vector3 pos)
		{
			// Props are neither dynamic nor placed on the ground, and are frozen without gravity,
			// so the road keeps its computed layout.
			var prop = World.CreateProp(model, pos, false, false);
			prop.IsPersistent = true;
			prop.IsCollisionProof = true;
			prop.IsExplosionProof = true;
			prop.IsFireProof = true;
			prop.IsPositionFrozen = true;
			prop.HasGravity = false;
			spawnedProps.Add(prop);
			return prop;
		}

		private Prop CreateProp(Model model, Vector3 pos, Quaternion quat)
		{
			var prop = CreateProp(model, pos);
			prop.Quaternion = quat;
			return prop;
		}

		public void DeleteRoad()
		{
			foreach (var prop in spawnedProps)
			{
				// Props already gone from the world are skipped. Wall pieces are deleted here too,
				// since CreateProp also put them in spawnedProps. roadLimits is left until the
				// next SpawnRoad.
				if (prop.Exists())
					prop.Delete();
			}

			spawnedProps.Clear();
			spawnedWalls.Clear();
		}
	}
}
