/*
 * Spatial index over a square grid of size by size cells, where each cell lists the decoration
 * spells that reach it. Add marks every cell whose center lies inside a source's spell circle, and
 * GetInfluence gathers the distinct sources covering any cell of a target's footprint. All sources
 * must be added before queries run, since GetInfluence reads only what the grid holds.
 */
using System.Collections.Generic;

namespace TelreVo.Ninja.Game.Shared
{
    public class InfluenceMap
    {
        // Grid
        private List< InfluenceNode >[,] influenceMap;

        public InfluenceMap( int size )
        {
            // Cells stay null until a spell reaches them, so untouched cells need no list.
            influenceMap = new List<InfluenceNode>[ size, size ];
        }

        public void Add( TelreVo.Ninja.Game.ServiceModel.Dtos.WorldEntityDto sourceDto, GameDataCommon gameData, eSpellId influenceSpell, int spellLevel )
        {
            // get properties
            BuildingProperties buildingProps = gameData.BuildingData.GetProperties( sourceDto.AssetId );
            Point2 size = buildingProps.Size;

            BuildingLevelProperties buildingLevelProps = buildingProps.GetLevelData( sourceDto.Level );

            // The rating requirement stays 0 unless the level data exists and unlocks by player
            // rating; the node carries it so the rating can be checked later.
            int ratingReq = 0;
            if ( buildingLevelProps != null && buildingLevelProps.unlockReqType == UnlockRequireType.URT_PLAYERRATING )
            {
                ratingReq = buildingLevelProps.unlockReqValue;
            }

            SpellProperties spellProperties = gameData.SpellData.GetProperties( influenceSpell );

            // grid positions and sizes
            float gridCenterX = sourceDto.GridX + size.x * 0.5f;
            float gridCenterZ = sourceDto.GridZ + size.y * 0.5f;

            float radius = spellProperties.radius;

            // circle bounding box - maximum rectangle
            // NOTE: This is over-proportional to radius squared, but acceptable, we don't have to optimize client side
            int gridTopLeftX = (int)( gridCenterX - radius );
            // Bounds are clamped to [0, size], and GetLength(0) serves both axes because the grid
            // is square. For example, GridX 10, width 2 and radius 3 give center 11 and the range
            // 8 to 14.
            gridTopLeftX = System.Math.Max( 0, System.Math.Min( influenceMap.GetLength( 0 ), gridTopLeftX ) );
            int gridTopLeftZ = (int)( gridCenterZ - radius );
            gridTopLeftZ = System.Math.Max( 0, System.Math.Min( influenceMap.GetLength( 0 ), gridTopLeftZ ) );
            int gridBottomRightX = (int)( gridCenterX + radius );
            gridBottomRightX = System.Math.Max( 0, System.Math.Min( influenceMap.GetLength( 0 ), gridBottomRightX ) );
            int gridBottomRightZ = (int)( gridCenterZ + radius );
            gridBottomRightZ = System.Math.Max( 0, System.Math.Min( influenceMap.GetLength( 0 ), gridBottomRightZ ) );

            // The upper bound is exclusive, so the example visits cells 8 to 13, and each cell is
            // kept only if its center point lies in the circle.
            for ( int x = gridTopLeftX; x < gridBottomRightX; ++x )
            {
                for ( int z = gridTopLeftZ; z < gridBottomRightZ; ++z )
                {
                    // +0.5 because grid space is made of blocks
                    // +0.5 because circle center is at building origin is top left (sourceDto.GridX/Z) but cumputations are made in centers of the tiles
                    if ( !DrUtils.PointInCircle( gridCenterX, gridCenterZ, spellProperties.radius, x + 0.5f, z + 0.5f ) )
                        continue;

                    if ( influenceMap[ x, z ] == null )
                        influenceMap[ x, z ] = new List<InfluenceNode>();

                    influenceMap[ x, z ].Add( new InfluenceNode() { entityId = sourceDto.Id, spellId = influenceSpell, spellLevel = spellLevel, ratingReq = ratingReq } );
                }
            }
        }

        public List< InfluenceNode > GetInfluence( TelreVo.Ninja.Game.ServiceModel.Dtos.WorldEntityDto entity, BuildingData buildData )
        {
            Point2 size = buildData.GetProperties( entity.AssetId ).Size;
            // The footprint end is exclusive and not clamped, so the entity must lie fully inside
            // the grid.
            int endGridX = entity.GridX + size.x;
            int endGridZ = entity.GridZ + size.y;

            List< InfluenceNode > output = new List<InfluenceNode>();

            for ( int x = entity.GridX; x < endGridX; ++x )
            {
                for ( int z = entity.GridZ; z < endGridZ; ++z )
                {
                    if ( influenceMap[ x, z ] == null )
                        continue;

                    List< InfluenceNode > nodes = influenceMap[ x, z ];

                    foreach ( InfluenceNode node in nodes )
                    {
                        // A building never counts as influencing itself.
                        if ( node.entityId == entity.Id )
                            continue;

                        // A source covering several footprint cells is listed once, keeping the
                        // first node found.
                        if ( output.Find( delegate (InfluenceNode e) { return e.entityId == node.entityId; } ) != null )
                            continue;

                        output.Add( node );
                    }
                }
            }

            // Null rather than an empty list tells UpdateInfluence to clear the entity's influence
            // data.
            if ( output.Count == 0 )
                return null;

            return output;
        }

        /// <summary>
        /// Holds one source's stamp in a cell: its entity id, spell, spell level and the player
        /// rating it needs.
        /// </summary>
        public class InfluenceNode
        {
            public string entityId;
            public eSpellId spellId;
            public int spellLevel;
            public int ratingReq;
        }
    }
}
