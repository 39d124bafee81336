// Map travel (job 6): places made by the story, the map, and the four ways a drive ends.
EXTERNAL ext_CreateLocation(template, x, y)
EXTERNAL ext_CreateLocationAtDistance(template, x, y, distance)
EXTERNAL ext_GetLocationDirection(id)
EXTERNAL ext_GetTerrainType(x, y)
EXTERNAL ext_SetTrailerPosition(x, y)
EXTERNAL ext_GetLocationTemplateDeck(id)

// The places that the story makes itself, -1 until made.
VAR WELL_ID = -1
VAR RUINS_ID = -1

=== map_travel ===
{ RUINS_ID < 0:
    ~ WELL_ID = ext_CreateLocationAtDistance("oasis", INT(COORDINATES_X), INT(COORDINATES_Y), 6.0)
    ~ RUINS_ID = ext_CreateLocationAtDistance("ruins", INT(COORDINATES_X), INT(COORDINATES_Y), 20.0)
}
~ temp heading = ext_GetLocationDirection(RUINS_ID)
We unroll the map on the table. Around the caravan: {ground(ext_GetTerrainType(INT(COORDINATES_X), INT(COORDINATES_Y)))}.
The old ruins lie {INT(LOCATION_DISTANCE)} leagues {compass(heading)}.
-> choose

= choose
+ [Look out over the land]
    #panorama
    From the roof of the wagon the whole country shows, every place on it.
    ...
    -> drive
+ [Drive on] -> drive
+ {COORDINATES_X != 0 || COORDINATES_Y != 0} [Take the old track back to the crossroads]
    ~ ext_SetTrailerPosition(0, 0)
    ~ TIME_HOUR = TIME_HOUR + 2.0
    We rattle back along the old track. Two hours lost.
    -> choose
+ [Fold the map] -> camp

= drive
<MAP>
+ [REACH]
    #hide_map
    -> reach
+ [ENCOUNTER]
    #stow_map
    -> encounter
+ [DAY END]
    #stow_map
    -> night
+ [EXIT]
    #hide_map
    -> camp

// LOCATION_DECK and LOCATION_ID name the place reached.
= reach
The caravan stops at the {LOCATION_DECK == oasis:oasis|ruins}.
{ LOCATION_ID == WELL_ID:
    We fill every skin at the spring; by the time we leave, it has run dry. #delete_location
- else:
    {ext_GetLocationTemplateDeck(LOCATION_ID) == ruins:Broken walls, half buried in sand.|Palm shade and cold water.}
}
-> choose

// Every other encounter is a sandstorm: the caravan waits it out and the map comes straight back.
= encounter
{ encounter % 2 == 1:
    A rider crosses our road, waves, and is gone in the dust.
    -> choose
}
~ TIME_HOUR = TIME_HOUR + 1.0
<FEEDBACK:TIME_HOUR>
-> drive

// The night passes on the map: the clock turns to the next morning and the drive goes on.
= night
~ DAYS_ELAPSED = DAYS_ELAPSED + 1
~ TIME_HOUR = 8.0
<FEEDBACK:TIME_HOUR>
-> drive

=== function ground(code)
{ code:
- 1: deep water
- 2: shallow water
- 3: mountains
- 4: forest
- else: open ground
}

=== function compass(angle)
{
- angle < 45 || angle >= 315: to the east
- angle < 135: to the north
- angle < 225: to the west
- else: to the south
}
