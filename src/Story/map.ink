// Map travel (job 6).
=== map_travel ===
The map is not unrolled yet.
-> camp
