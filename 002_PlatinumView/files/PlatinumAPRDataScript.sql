<?xml version="1.0" encoding="utf-8"?>
<DatabaseUpdates>
  <version id="24" />
</DatabaseUpdates>
