return package.loaded.Velrerex ~= nil and import("Init") ~= nil
