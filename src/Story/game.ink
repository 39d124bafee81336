// The game's story: a short caravan journey that reaches every job of the game from the start.
// Compile with: node src/Story/compile.js src/Story/game.ink src/Story/game.json
INCLUDE choices.ink
INCLUDE map.ink
INCLUDE trade.ink
INCLUDE ritual.ink

// Set by the game.
VAR INVENTORY = 0
VAR COMPANIONS = 0
VAR ENCOUNTERS_DECK = 0
VAR INTERLUDES_DECK = 0
VAR QUERY_COUNT = 0
VAR CHOICE_OBJECT = 0
VAR CHOICE_NAME_RAW = ""
VAR CHOICE_INAPPROPRIATE = false
VAR LAST_EVENT_ID = 0
VAR LAST_EVENT_DURATION = 0.0
VAR LOCATION_DECK = 0
VAR LOCATION_ID = 0
VAR LOCATION_X = 0
VAR LOCATION_Y = 0
VAR LOCATION_DISTANCE = 0.0
VAR COORDINATES_X = 0.0
VAR COORDINATES_Y = 0.0
VAR LAST_RUNE = 0
VAR DO_INTRO = true
VAR OUTPUT_0 = 0
VAR OUTPUT_1 = 0
// One deck id per location template.
VAR oasis = 0
VAR ruins = 0

// Read by the game.
VAR TIME_HOUR = 8.0
VAR DAYS_ELAPSED = 1
VAR RUNES_LEFT = 12
VAR RUNES_GOOD = 0
VAR RUNES_BAD = 0
VAR G_CARAVAN_SPEED = 1.0
VAR G_CONSISTENCY = 0.0

EXTERNAL ext_InitializationCallback()
EXTERNAL ext_NewObj(template)
EXTERNAL ext_NewChar(alias, template, temp)
EXTERNAL ext_AddObj(inventory, obj)
EXTERNAL ext_RemoveObj(inventory, obj)
EXTERNAL ext_GetObj(inventory, name, number)

~ ext_InitializationCallback()
{ DO_INTRO:
    -> intro
- else:
    -> camp
}

=== intro ===
~ temp bob = ext_NewChar("bob", "bob", false)
~ temp ada = ext_NewChar("ada", "ada", false)
#background:bgd_desert #music:road_theme #focus:adama,immediate
The sun climbs over the dunes. The caravan creaks awake.
<bob>Morning! The kettle is on. #emote:show #emote:inside
<bob>Did you sleep at all?
<ada>Not a wink. #emote:show #emote:suspicious
...
<ada>Someone was walking around the wagons all night. #emote:surprised
$NewObj:rope
We find an old bread loaf under the seat.
~ temp bread = ext_NewObj("bread")
~ ext_AddObj(INVENTORY, bread)
<FEEDBACK:GAIN_ITEM>
~ TIME_HOUR = TIME_HOUR + 1.0
<FEEDBACK:TIME_HOUR>
~ G_CONSISTENCY = G_CONSISTENCY + 2.0
<FEEDBACK:G_CONSISTENCY>
-> camp

=== camp ===
#focus:adama,fast
The caravan rests by the road.
+ [Look around] -> tags_tour
+ [Talk with the others] -> choices_tour
+ [Open the map] -> map_travel
+ [Trade with the merchant] -> trade
+ [Read the runes] -> ritual
+ [End the journey] -> the_end

=== tags_tour ===
#wipe #background:bgd_forest
The road winds into a forest.
...
The wind drops.
... #wait:2
<bob>Look at that! #focus:other,slow #emote:laugh #emote:smile
<bob>Ha. #emote:embarassed #emote:idle #emote:spin=spiral #emote:wave
#music:night_theme,noloop,0.5
The trees close in behind us. #focus:outside,fast #emote:outside
<ada>Let's go back inside. #focus:ada #emote:inside #emote:hide
...
#transition:quick
A short rest.
...
#transition:travel #background:bgd_village_square
We roll into a village square.
...
#transition:night #music:off
Night falls on the square.
...
#wipe #wipechar
The square is empty again.
-> camp

=== the_end ===
The journey ends here, for now. #end
-> END
